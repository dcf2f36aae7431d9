/*
 * Runs citation lookups against a ready-made Lucene index on disk. One reader is shared, opened on
 * first use and refreshed when the index changes. Search turns journal, year, volume and page into
 * a query in which every term is required. It maps the hits to CitationRecord objects and then
 * keeps only exact journal matches. With no criteria at all it lists documents from the highest
 * document number down. Journal suggestions come from a full scan of every title and are cached
 * until ReleaseReader. Every method that reads the index holds _gate while it calls GetReader.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Talromex.Models;
using Talromex.Utilities;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.QueryParsers.Classic;
using Lucene.Net.Search;
using Lucene.Net.Store;
using Lucene.Net.Util;

namespace Talromex.Services
{
    /// <summary>
    /// Searches a standalone, pre-built Lucene index of citations (tblcitation).
    /// The reader is opened lazily on first search and reopened via
    /// OpenIfChanged thereafter.
    /// </summary>
    public sealed class CitationSearchService : ICitationSearchService, IDisposable
    {
        /// <summary>
        /// The same version is used for both the analyzer and the query parser.
        /// </summary>
        private const LuceneVersion Version = LuceneVersion.LUCENE_48;

        // Field names exactly match the indexed document.
        private const string TitleField   = "tblcitation.citation_title";
        /// <summary>
        /// Read also tries each of these names with "_raw" appended when the plain field is empty.
        /// </summary>
        private const string VolumeField  = "tblcitation.volume_no";
        private const string PageField    = "tblcitation.page_no";
        private const string YearField    = "tblcitation.year";
        private const string IdField      = "tblcitation.citation_id";
        private const string JudgementIdField = "tblcitation.judgement_id";

        private readonly IExceptionLogger _logger;
        private Lucene.Net.Store.Directory _directory;
        private DirectoryReader _reader;
        /// <summary>
        /// Filled on the first call to GetJournalSuggestions. Only ReleaseReader resets it.
        /// </summary>
        private IReadOnlyList<string> _journalCache;
        private readonly object _gate = new object();
        private readonly StandardAnalyzer _analyzer = new StandardAnalyzer(Version);

        public CitationSearchService(IExceptionLogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// The index counts as present only when its folder holds at least one file whose name
        /// starts with "segments".
        /// </summary>
        public bool IndexExists =>
            System.IO.Directory.Exists(AppConstants.CitationIndexPath)
            && System.IO.Directory.EnumerateFiles(AppConstants.CitationIndexPath, "segments*").Any();

        /// <summary>
        /// Throws when the index is missing. If all four inputs are blank, it returns
        /// GetRecent(maxResults) instead.
        /// </summary>
        public IReadOnlyList<CitationRecord> Search(string journal, string year, string volume, string page, int maxResults = 300)
        {
            if (!IndexExists)
            {
                throw new InvalidOperationException("No citation index found at:\n" + AppConstants.CitationIndexPath);
            }

            Query query = BuildQuery(journal, year, volume, page);
            if (query == null)
            {
                return GetRecent(maxResults);
            }

            bool journalPresent = !string.IsNullOrWhiteSpace(journal);

            lock (_gate)
            {
                IndexSearcher searcher = new IndexSearcher(GetReader());

                // The journal text is analysed, so other journals sharing a word
                // can crowd a fixed top-K; retrieve a generous pool and filter
                // down to the exact journal below.
                int fetch = journalPresent ? Math.Max(maxResults, 5000) : Math.Max(1, maxResults);
                TopDocs top = searcher.Search(query, fetch);

                List<CitationRecord> results = new List<CitationRecord>(top.ScoreDocs.Length);
                foreach (ScoreDoc scoreDoc in top.ScoreDocs)
                {
                    results.Add(MapDocument(searcher.Doc(scoreDoc.Doc)));
                }

                if (journalPresent)
                {
                    // A result is kept when the trimmed input equals either the abbreviation or
                    // the full name, ignoring case.
                    string wanted = journal.Trim();
                    results = results
                        .Where(r =>
                            string.Equals(r.Abbreviation, wanted, StringComparison.OrdinalIgnoreCase)
                            || string.Equals(r.JournalName, wanted, StringComparison.OrdinalIgnoreCase))
                        .ToList();
                }

                if (results.Count > maxResults)
                {
                    results = results.Take(maxResults).ToList();
                }

                return results;
            }
        }

        /// <summary>
        /// Walks document numbers downward from the highest one and stops once count live documents
        /// are collected. A null liveDocs means the index has no deletions.
        /// </summary>
        public IReadOnlyList<CitationRecord> GetRecent(int count = 200)
        {
            if (count <= 0 || !IndexExists)
            {
                return Array.Empty<CitationRecord>();
            }

            lock (_gate)
            {
                DirectoryReader reader = GetReader();
                IBits liveDocs = MultiFields.GetLiveDocs(reader);
                List<CitationRecord> results = new List<CitationRecord>(count);

                for (int i = reader.MaxDoc - 1; i >= 0 && results.Count < count; i--)
                {
                    if (liveDocs != null && !liveDocs.Get(i))
                    {
                        continue;
                    }
                    results.Add(MapDocument(reader.Document(i)));
                }

                return results;
            }
        }

        /// <summary>
        /// Reads every live title and adds its abbreviation and full name to a case-insensitive
        /// sorted set. If the scan fails partway, the names found so far are still cached and
        /// returned.
        /// </summary>
        public IReadOnlyList<string> GetJournalSuggestions()
        {
            if (_journalCache != null)
            {
                return _journalCache;
            }

            if (!IndexExists)
            {
                return _journalCache = Array.Empty<string>();
            }

            SortedSet<string> names = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);

            lock (_gate)
            {
                try
                {
                    DirectoryReader reader = GetReader();
                    IBits liveDocs = MultiFields.GetLiveDocs(reader);
                    for (int i = 0; i < reader.MaxDoc; i++)
                    {
                        if (liveDocs != null && !liveDocs.Get(i))
                        {
                            continue;
                        }

                        (string abbreviation, string full) = SplitTitle(Read(reader.Document(i), TitleField));
                        if (!string.IsNullOrWhiteSpace(abbreviation))
                        {
                            names.Add(abbreviation);
                        }
                        if (!string.IsNullOrWhiteSpace(full))
                        {
                            names.Add(full);
                        }
                    }
                }
                catch (Exception exception)
                {
                    _logger.Log(exception, nameof(CitationSearchService));
                }
            }

            return _journalCache = names.ToList();
        }

        /// <summary>
        /// Each non-blank input adds one required clause. When no clause is added, the method
        /// returns null, which tells Search to list recent documents.
        /// </summary>
        private Query BuildQuery(string journal, string year, string volume, string page)
        {
            BooleanQuery root = new BooleanQuery();

            AddText(root, journal, TitleField);
            AddText(root, year, YearField);
            AddText(root, volume, VolumeField);

            // Page matches any page number that starts with the typed value.
            AddPagePrefix(root, page);

            return root.Clauses.Count == 0 ? null : root;
        }

        private void AddPagePrefix(BooleanQuery root, string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return;
            }

            // PrefixQuery is not analysed, so the value is lowered by hand to match the lower-case
            // indexed terms. For example, "12" matches 12, 120 and 1234.
            value = value.Trim().ToLowerInvariant();

            try
            {
                root.Add(new PrefixQuery(new Term(PageField, value)), Occur.MUST);
            }
            catch (Exception exception)
            {
                _logger.Log(exception, nameof(CitationSearchService));
            }
        }

        /// <summary>
        /// Parses the input against one field. With AND as the default operator, every word typed
        /// must appear in that field.
        /// </summary>
        private void AddText(BooleanQuery root, string value, string field)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return;
            }

            QueryParser parser = new QueryParser(Version, field, _analyzer)
            {
                DefaultOperator = Operator.AND,
                AllowLeadingWildcard = true
            };

            try
            {
                root.Add(parser.Parse(value.Trim()), Occur.MUST);
            }
            catch (ParseException)
            {
                // Fall back to a fully escaped literal so unbalanced quotes/parens
                // can't abort the whole search.
                try
                {
                    // If the escaped text also fails to parse, the error is logged and this field
                    // adds no clause, so the search runs on the other fields only.
                    root.Add(parser.Parse(QueryParserBase.Escape(value.Trim())), Occur.MUST);
                }
                catch (ParseException exception)
                {
                    _logger.Log(exception, nameof(CitationSearchService));
                }
            }
        }

        private static CitationRecord MapDocument(Document doc)
        {
            (string abbreviation, string full) = SplitTitle(Read(doc, TitleField));

            return new CitationRecord
            {
                CitationId = Read(doc, IdField),
                Abbreviation = abbreviation,
                JournalName = full,
                Volume = CleanVolume(Read(doc, VolumeField)),
                Page = Read(doc, PageField),
                Year = Read(doc, YearField),
                JudgementId = Read(doc, JudgementIdField)
            };
        }

        // The stored title is "Abbreviation ... Full Name". Split on the first
        // such run of three dots.
        private static (string Abbreviation, string Full) SplitTitle(string title)
        {
            if (string.IsNullOrWhiteSpace(title))
            {
                return (string.Empty, string.Empty);
            }

            int idx = title.IndexOf("...", StringComparison.Ordinal);
            if (idx < 0)
            {
                return (title.Trim(), string.Empty);
            }

            string abbr = title.Substring(0, idx).Trim();
            string full = title.Substring(idx + 3).Trim();
            return (abbr, full);
        }

        private static string CleanVolume(string value) => value.Trim();

        private static string Read(Document doc, string field)
        {
            string value = doc.Get(field);
            // An empty field, or one holding the text "System.Byte[]", falls back to the "_raw"
            // field, and to an empty string if that is unusable too. Non-empty results are
            // trimmed.
            if (string.IsNullOrEmpty(value) || value == "System.Byte[]")
            {
                string raw = doc.Get(field + "_raw");
                value = (string.IsNullOrEmpty(raw) || raw == "System.Byte[]") ? string.Empty : raw;
            }
            return value?.Trim() ?? string.Empty;
        }

        /// <summary>
        /// Callers hold _gate. OpenIfChanged returns null when the index is unchanged, so the same
        /// reader is reused. Otherwise the old reader is disposed and the new one takes its place.
        /// </summary>
        private DirectoryReader GetReader()
        {
            if (_directory == null)
            {
                _directory = FSDirectory.Open(AppConstants.CitationIndexPath);
            }

            if (_reader == null)
            {
                _reader = DirectoryReader.Open(_directory);
                return _reader;
            }

            DirectoryReader changed = DirectoryReader.OpenIfChanged(_reader);
            if (changed != null)
            {
                _reader.Dispose();
                _reader = changed;
            }

            return _reader;
        }

        /// <summary>Releases the Lucene reader and directory so the index files
        /// are no longer held open, and clears the journal cache.</summary>
        public void ReleaseReader()
        {
            lock (_gate)
            {
                try { _reader?.Dispose(); } catch (Exception exception) { _logger.Log(exception, nameof(CitationSearchService)); }
                finally { _reader = null; }

                try { _directory?.Dispose(); } catch (Exception exception) { _logger.Log(exception, nameof(CitationSearchService)); }
                finally { _directory = null; }

                _journalCache = null;
            }
        }

        /// <summary>Frees the reader, directory and analyzer.</summary>
        public void Dispose()
        {
            try
            {
                _reader?.Dispose();
                _directory?.Dispose();
                _analyzer?.Dispose();
            }
            catch (Exception exception)
            {
                _logger.Log(exception, nameof(CitationSearchService));
            }
        }
    }
}
