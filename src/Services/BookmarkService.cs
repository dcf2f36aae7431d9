/*
 * Keeps a list of bookmarked judgements in memory and mirrors it to a tab-separated text file, one
 * judgement per line. Each public method takes the same lock and works on the list that Load
 * returns. Load reads the file once and caches the result. Every change rewrites the whole file
 * through Save and WriteLines. The id, title and subtitle of a new bookmark come from a SearchHit:
 * Pick checks a list of field names in order and uses the first one that holds a usable value.
 * Export and Import use the same line format as the data file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Talromex.Models;
using Talromex.Utilities;

namespace Talromex.Services
{
    /// <summary>
    /// Persists the attorney's saved judgements to a plain tab-separated file in
    /// the application's data directory.
    /// </summary>
    public sealed class BookmarkService : IBookmarkService
    {
        // When several fields carry a judgement id, this order decides which id wins.
        private static readonly string[] JudgementIdFields =
        {
            "tbljudgement.judgement_id_raw",
            "tbljudgement.judgement_id",
            "tbljudgementtext.JudgementID_raw",
            "tbljudgementtext.JudgementID",
            "tblcase.judgement_id_raw",
            "tblcase.judgement_id"
        };

        /// <summary>
        /// For each of the field lists below, Pick uses the first field that holds text, so the raw
        /// column is preferred when it is present.
        /// </summary>
        private static readonly string[] ApplicantFields =
        {
            "tblcase.applicant_name_raw",
            "tblcase.applicant_name"
        };

        private static readonly string[] RespondentFields =
        {
            "tblcase.respondent_name_raw",
            "tblcase.respondent_name"
        };

        private static readonly string[] CaseNumberFields =
        {
            "tblcase.case_number_raw",
            "tblcase.case_number"
        };

        private static readonly string[] CourtFields =
        {
            "tblcase.court_raw",
            "tblcase.court"
        };

        private static readonly string[] CaseTopicFields =
        {
            "tblcase.case_topic_raw",
            "tblcase.case_topic"
        };

        /// <summary>
        /// The data file lives in the database directory, and Save creates that directory before
        /// writing.
        /// </summary>
        private static readonly string FilePath =
            Path.Combine(AppConstants.DatabaseDirectory, "bookmarked-judgements.txt");

        private readonly IExceptionLogger _logger;
        /// <summary>
        /// Null means the file has not been read yet, or that the last read failed; Save refuses to
        /// write while it is null.
        /// </summary>
        private List<BookmarkedJudgment> _cache;
        /// <summary>
        /// Guards _cache and the data file, so a load, change and save run as one step.
        /// </summary>
        private readonly object _gate = new object();

        public BookmarkService(IExceptionLogger logger)
        {
            _logger = logger;
        }

        public string GetJudgementId(SearchHit hit)
        {
            return Pick(hit, JudgementIdFields);
        }

        /// <summary>
        /// A hit with no usable id counts as not bookmarked. Ids are compared ignoring case.
        /// </summary>
        public bool IsBookmarked(SearchHit hit)
        {
            string id = GetJudgementId(hit);
            if (string.IsNullOrWhiteSpace(id))
            {
                return false;
            }

            lock (_gate)
            {
                return Load().Any(b => string.Equals(b.JudgementId, id, StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// Returns the new state: false when an existing bookmark was removed, true when one was
        /// added. A hit without an id is ignored and returns false.
        /// </summary>
        public bool Toggle(SearchHit hit)
        {
            string id = GetJudgementId(hit);
            if (string.IsNullOrWhiteSpace(id))
            {
                return false;
            }

            lock (_gate)
            {
                List<BookmarkedJudgment> list = Load();
                int existing = list.FindIndex(b => string.Equals(b.JudgementId, id, StringComparison.OrdinalIgnoreCase));
                if (existing >= 0)
                {
                    list.RemoveAt(existing);
                    Save(list);
                    return false;
                }

                // New bookmarks go to the front, so the list stays newest first, matching the
                // order Import sorts to.
                list.Insert(0, new BookmarkedJudgment
                {
                    JudgementId = id,
                    Title = BuildTitle(hit),
                    Subtitle = BuildSubtitle(hit),
                    SavedAt = DateTime.Now
                });
                Save(list);
                return true;
            }
        }

        public IReadOnlyList<BookmarkedJudgment> GetAll()
        {
            lock (_gate)
            {
                // Return a copy so callers never hold the cached list.
                return Load().ToList();
            }
        }

        /// <summary>
        /// Removes every entry with this id, not only the first, and skips the write when nothing
        /// matched.
        /// </summary>
        public void Remove(string judgementId)
        {
            if (string.IsNullOrWhiteSpace(judgementId))
            {
                return;
            }

            lock (_gate)
            {
                List<BookmarkedJudgment> list = Load();
                int removed = list.RemoveAll(b => string.Equals(b.JudgementId, judgementId, StringComparison.OrdinalIgnoreCase));
                if (removed > 0)
                {
                    Save(list);
                }
            }
        }

        /// <summary>
        /// Setting _cache before calling Save lets Clear succeed even after a failed read, because
        /// Save only refuses while _cache is null.
        /// </summary>
        public void Clear()
        {
            lock (_gate)
            {
                _cache = new List<BookmarkedJudgment>();
                Save(_cache);
            }
        }

        /// <summary>
        /// Writes the current list in the data-file format. The target folder is not created here,
        /// and a blank path is ignored.
        /// </summary>
        public void Export(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                return;
            }

            lock (_gate)
            {
                WriteLines(filePath, Load());
            }
        }

        /// <summary>
        /// Merges bookmarks from another file and returns how many were added. The incoming file is
        /// parsed outside the lock because it does not touch the cache.
        /// </summary>
        public int Import(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
            {
                return 0;
            }

            List<BookmarkedJudgment> incoming = ParseFile(filePath) ?? new List<BookmarkedJudgment>();
            lock (_gate)
            {
                List<BookmarkedJudgment> list = Load();
                HashSet<string> existing = new HashSet<string>(
                    list.Select(b => b.JudgementId), StringComparer.OrdinalIgnoreCase);

                int added = 0;
                foreach (BookmarkedJudgment candidate in incoming)
                {
                    // existing.Add returns false for an id that is already known, whether it is in
                    // the list or earlier in the incoming file. So the first copy wins, and lines
                    // with a blank id are dropped.
                    if (string.IsNullOrWhiteSpace(candidate.JudgementId) || !existing.Add(candidate.JudgementId))
                    {
                        continue;
                    }
                    list.Add(candidate);
                    added++;
                }

                if (added > 0)
                {
                    // Sorts descending by SavedAt, so the newest bookmarks come first.
                    list.Sort((a, b) => b.SavedAt.CompareTo(a.SavedAt));
                    Save(list);
                }

                return added;
            }
        }

        private List<BookmarkedJudgment> Load()
        {
            if (_cache != null)
            {
                return _cache;
            }

            // A file that could not be read is not cached as empty: the next call reads it again,
            // and Save refuses to replace it meanwhile.
            _cache = File.Exists(FilePath) ? ParseFile(FilePath) : new List<BookmarkedJudgment>();
            // After a failed read, _cache stays null and the caller gets a new empty list. Any
            // change made to that list ends in Save throwing.
            return _cache ?? new List<BookmarkedJudgment>();
        }

        private void Save(List<BookmarkedJudgment> list)
        {
            if (_cache == null)
            {
                throw new IOException("The bookmark file could not be read, so it was not overwritten.");
            }

            Directory.CreateDirectory(AppConstants.DatabaseDirectory);
            WriteLines(FilePath, list);
        }

        /// <summary>
        /// Each line holds id, saved time, title and subtitle. Lines with fewer than four parts are
        /// skipped, and any extra parts are ignored. Returns null if reading fails.
        /// </summary>
        private List<BookmarkedJudgment> ParseFile(string path)
        {
            List<BookmarkedJudgment> list = new List<BookmarkedJudgment>();
            try
            {
                string[] lines = File.ReadAllLines(path);
                foreach (string line in lines)
                {
                    string[] parts = line.Split('\t');
                    if (parts.Length < 4)
                    {
                        continue;
                    }

                    // If the date cannot be parsed, savedAt keeps its default value,
                    // DateTime.MinValue, so the entry sorts last.
                    DateTime.TryParse(parts[1], out DateTime savedAt);
                    list.Add(new BookmarkedJudgment
                    {
                        JudgementId = parts[0],
                        SavedAt = savedAt,
                        Title = parts[2],
                        Subtitle = parts[3]
                    });
                }
            }
            catch (Exception exception)
            {
                _logger.Log(exception, "BookmarkService");
                return null;
            }

            return list;
        }

        private void WriteLines(string path, List<BookmarkedJudgment> list)
        {
            try
            {
                // The "o" round-trip format keeps the full date and time, so the value reads back
                // exactly through DateTime.TryParse in ParseFile.
                IEnumerable<string> lines = list.Select(b => string.Join("\t",
                    Clean(b.JudgementId),
                    b.SavedAt.ToString("o"),
                    Clean(b.Title),
                    Clean(b.Subtitle)));
                File.WriteAllLines(path, lines);
            }
            catch (Exception exception)
            {
                _logger.Log(exception, "BookmarkService");
                // Rethrown after logging, so the caller sees a failed save.
                throw;
            }
        }

        private static string Clean(string value)
        {
            // Tabs and line breaks would split a field or a record, so they become spaces. Null
            // becomes an empty string.
            return string.IsNullOrEmpty(value) ? string.Empty : value.Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ').Trim();
        }

        private static string BuildTitle(SearchHit hit)
        {
            // Fallback order: "applicant vs. respondent", then whichever one party is present,
            // then the case topic, then a fixed placeholder.
            string applicant = Pick(hit, ApplicantFields);
            string respondent = Pick(hit, RespondentFields);
            if (applicant.Length > 0 && respondent.Length > 0)
            {
                return applicant + " vs. " + respondent;
            }
            if (applicant.Length > 0)
            {
                return applicant;
            }
            if (respondent.Length > 0)
            {
                return respondent;
            }

            string topic = Pick(hit, CaseTopicFields);
            return topic.Length > 0 ? topic : "Untitled judgement";
        }

        private static string BuildSubtitle(SearchHit hit)
        {
            string caseNumber = Pick(hit, CaseNumberFields);
            string court = Pick(hit, CourtFields);
            if (caseNumber.Length > 0 && court.Length > 0)
            {
                return caseNumber + "  ·  " + court;
            }
            // With both present the result looks like "12/2020  ·  Court", with the separator
            // between them. With neither present it returns an empty string.
            return caseNumber.Length > 0 ? caseNumber : court;
        }

        private static string Pick(SearchHit hit, System.Collections.Generic.IEnumerable<string> candidates)
        {
            foreach (string field in candidates)
            {
                string value = hit.Get(field);
                // A field equal to the text "System.Byte[]" is treated as empty, the same as a
                // blank one.
                if (!string.IsNullOrWhiteSpace(value) && value != "System.Byte[]")
                {
                    return value.Trim();
                }
            }
            return string.Empty;
        }
    }
}
