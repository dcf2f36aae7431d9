/*
 * Keeps a newest-first list of judgements the user opened, at most 30, in memory and in a
 * tab-separated text file under the database directory. Record takes an id, title and subtitle
 * from a search hit through ordered field lists, moves that entry to the front, trims the list and
 * writes it all back; GetRecent and Clear work on the same list. Load reads the file into _cache
 * on first use only, and all three public methods touch the cache under _gate. File errors are
 * logged and swallowed, so the in-memory list keeps working.
 */
using Talromex.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Talromex.Utilities;
namespace Talromex.Services;

/// <summary>
/// Tracks the judgements opened most recently (newest first), capped at
/// <see cref="MaxEntries"/>. Persisted to a small tab-delimited file so the
/// dashboard band survives restarts.
/// </summary>
public sealed class RecentJudgmentService : IRecentJudgmentService
    {
        private const int MaxEntries = 30;
        private readonly IExceptionLogger _logger;
        /// <summary>
        /// Null until the first Load; from then on this list is what every method reads, and the
        /// file is only written.
        /// </summary>
        private List<RecentJudgment>? _cache;
        private readonly object _gate = new();

        public RecentJudgmentService(IExceptionLogger logger) => _logger = logger;

        public void Record(SearchHit hit)
        {
            // A hit with no judgement id in any of the listed fields is not recorded.
            var id = Pick(hit, JudgementIdFields);
            if (string.IsNullOrWhiteSpace(id)) return;

            var entry = new RecentJudgment
            {
                JudgementId = id,
                Title = BuildTitle(hit),
                Subtitle = BuildSubtitle(hit),
                OpenedAt = DateTime.Now
            };

            lock (_gate)
            {
                var list = Load();
                // Drops any earlier entry for the same id, ignoring case, so reopening moves it to
                // the front: with [A, B, C], recording B gives [B, A, C].
                list.RemoveAll(r => string.Equals(r.JudgementId, id, StringComparison.OrdinalIgnoreCase));
                list.Insert(0, entry);
                // With 31 entries, RemoveRange(30, 1) drops the oldest one.
                if (list.Count > MaxEntries) list.RemoveRange(MaxEntries, list.Count - MaxEntries);
                _cache = list;
                Save(list);
            }
        }

        public IReadOnlyList<RecentJudgment> GetRecent(int count)
        {
            // Returns a copy, so callers cannot change the cache; a negative count gives an empty
            // list.
            lock (_gate) return Load().Take(Math.Max(0, count)).ToList();
        }

        public void Clear()
        {
            lock (_gate)
            {
                // Clear writes an empty file rather than deleting it.
                _cache = new List<RecentJudgment>();
                Save(_cache);
            }
        }

        private List<RecentJudgment> Load()
        {
            if (_cache is not null) return _cache;

            var list = new List<RecentJudgment>();
            try
            {
                if (File.Exists(FilePath))
                {
                    foreach (var raw in File.ReadAllLines(FilePath))
                    {
                        var parts = raw.Split('\t');
                        // Lines with fewer than four tab-separated fields are skipped; any extra
                        // fields are ignored.
                        if (parts.Length < 4) continue;
                        // Tries the invariant round-trip parse that matches the "o" format Save
                        // writes, then the current culture; if both fail the time becomes
                        // DateTime.MinValue.
                        if (!DateTime.TryParse(parts[1], System.Globalization.CultureInfo.InvariantCulture,
                                System.Globalization.DateTimeStyles.RoundtripKind, out var when)
                            && !DateTime.TryParse(parts[1], out when))
                            when = DateTime.MinValue;
                        list.Add(new RecentJudgment
                        {
                            JudgementId = parts[0],
                            OpenedAt = when,
                            Title = parts[2],
                            Subtitle = parts[3]
                        });
                    }
                }
            }
            catch (Exception ex) { _logger.Log(ex, nameof(RecentJudgmentService)); }

            // The cache is set even if the file was missing or unreadable, so the read is not
            // retried and the next Save replaces the file.
            _cache = list;
            return _cache;
        }

        private void Save(List<RecentJudgment> list)
        {
            try
            {
                Directory.CreateDirectory(AppConstants.DatabaseDirectory);
                var lines = list.Select(r => string.Join("\t",
                    Clean(r.JudgementId),
                    r.OpenedAt.ToString("o"),
                    Clean(r.Title),
                    Clean(r.Subtitle)));
                File.WriteAllLines(FilePath, lines);
            }
            catch (Exception ex) { _logger.Log(ex, nameof(RecentJudgmentService)); }
        }

        /// <summary>
        /// Tabs and line breaks become spaces so a value cannot split a field or a line when the
        /// file is read back.
        /// </summary>
        private static string Clean(string? value) =>
            string.IsNullOrEmpty(value) ? string.Empty : value.Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ').Trim();

        // ---- title / subtitle derivation from a search hit --------------------

        private static string BuildTitle(SearchHit hit)
        {
            var applicant = Pick(hit, ApplicantFields);
            var respondent = Pick(hit, RespondentFields);
            // With both names the title is "Applicant vs. Respondent"; otherwise one name, then
            // the case topic, then "Untitled judgement".
            if (applicant.Length > 0 && respondent.Length > 0) return $"{applicant} vs. {respondent}";
            if (applicant.Length > 0) return applicant;
            if (respondent.Length > 0) return respondent;
            var topic = Pick(hit, CaseTopicFields);
            return topic.Length > 0 ? topic : "Untitled judgement";
        }

        private static string BuildSubtitle(SearchHit hit)
        {
            var caseNumber = Pick(hit, CaseNumberFields);
            var courtName = Pick(hit, CourtFields);
            // Gives "12/2020  ·  High Court" when both are present, one of them otherwise, or an
            // empty string when neither is.
            if (caseNumber.Length > 0 && courtName.Length > 0) return $"{caseNumber}  ·  {courtName}";
            return caseNumber.Length > 0 ? caseNumber : courtName;
        }

        private static string Pick(SearchHit hit, IEnumerable<string> candidates)
        {
            foreach (var field in candidates)
            {
                var value = hit.Get(field);
                // The text "System.Byte[]", which a byte array's default ToString yields, is
                // treated as empty so the next field is tried.
                if (!string.IsNullOrWhiteSpace(value) && value != "System.Byte[]") return value.Trim();
            }
            return string.Empty;
        }

        // The `raw` variants are preferred since they carry the original
        // database casing/spelling.
        private static readonly string[] JudgementIdFields =
            { "tbljudgement.judgement_id_raw", "tbljudgement.judgement_id", "tbljudgementtext.JudgementID_raw",
              "tbljudgementtext.JudgementID", "tblcase.judgement_id_raw", "tblcase.judgement_id" };
        private static readonly string[] ApplicantFields = { "tblcase.applicant_name_raw", "tblcase.applicant_name" };
        private static readonly string[] RespondentFields = { "tblcase.respondent_name_raw", "tblcase.respondent_name" };
        private static readonly string[] CaseNumberFields = { "tblcase.case_number_raw", "tblcase.case_number" };
        private static readonly string[] CourtFields = { "tblcase.court_raw", "tblcase.court" };
        private static readonly string[] CaseTopicFields = { "tblcase.case_topic_raw", "tblcase.case_topic" };
        private static readonly string FilePath = Path.Combine(AppConstants.DatabaseDirectory, "recent-judgements.txt");
    }
