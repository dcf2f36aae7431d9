/*
 * Runs searches, recent-case listings, spelling corrections and type-ahead suggestions over one or
 * more Lucene indexes whose folders come from AppConstants.GetLuceneIndexPaths. Every public
 * method that reads the index takes the _gate lock and calls GetReader. GetReader opens each
 * folder once, refreshes changed ones with OpenIfChanged, and returns either the single reader or
 * a MultiReader over all of them. Query text is stripped of stop words and parsed by
 * MultiFieldQueryParser, with escaping fallbacks when parsing fails. Matched documents go through
 * MapDocument, which splits stored values into text fields and binary blobs. ReleaseReader and
 * Dispose close readers and directories, and the next call reopens them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Talromex.Utilities;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.QueryParsers.Classic;
using Lucene.Net.Search;
using Lucene.Net.Store;
using Lucene.Net.Util;
using Talromex.Models;

namespace Talromex.Services
{
    /// <summary>
    /// Keeps index readers open between calls. All reader state below is read and changed only
    /// inside lock (_gate), so calls from several threads run one at a time.
    /// </summary>
    public sealed class LuceneSearchService : ILuceneSearchService, IDisposable
    {
        /// <summary>
        /// Lucene 4.8 compatibility setting shared by the analyzer and by every query parser built
        /// here, so query text is tokenised the same way in each of them.
        /// </summary>
        private const LuceneVersion Version = LuceneVersion.LUCENE_48;
        private readonly IExceptionLogger _logger;
        /// <summary>
        /// One analyzer instance serves every parser created in this class; Dispose releases it.
        /// </summary>
        private readonly StandardAnalyzer _analyzer = new StandardAnalyzer(Version);
        private readonly object _gate = new object();
        /// <summary>
        /// _directories and _subReaders grow together in GetReader, one directory and one reader
        /// per index path, in the same order; ReleaseReader clears both.
        /// </summary>
        private readonly List<Directory> _directories = new List<Directory>();
        private readonly List<DirectoryReader> _subReaders = new List<DirectoryReader>();
        /// <summary>
        /// The reader that searches use. With one path it is the single entry of _subReaders;
        /// otherwise it is a MultiReader over them that does not own its sub-readers. It is null
        /// until the first GetReader and after ReleaseReader.
        /// </summary>
        private IndexReader? _reader;
        /// <summary>
        /// Upper bound on the live documents GetLatestByCaseDate reads, counted from the highest
        /// document number down; deleted documents are skipped and not counted.
        /// </summary>
        private const int CaseDateScanWindow = 5000;

        /// <summary>
        /// Default fields for FreeTextSearch when the caller passes no field list; a term may match
        /// in any of them.
        /// </summary>
        private static readonly string[] SearchFields = {
            "tblcase.case_topic",
            "tblcase.applicant_name",
            "tblcase.respondent_name",
            "tblcase.advocate_appered",
            "tblcase.judges",
            "tblcase.court",
            "tblcase.case_number",
            "tblcase.case_ref",
            "tblcase.case_ref_type",
            "tblcase.case_law",
            "tblcase.case_type",
            "tblcase.bench_type",
            "tblcase.LongNote",
            "tblcase.YearOfCase",
            "tblcase.case_date",
            "tbljudgement.judgement_desc",
            "tbljudgementtext.JudgementText",
            "tbljudgementtext.HeadNote"
        };

        /// <summary>
        /// Passed to IndexSearcher.Doc so that ranking free-text hits by date loads only these
        /// stored fields, not whole documents with judgement text.
        /// </summary>
        private static readonly HashSet<string> DateFieldsToLoad = new(StringComparer.OrdinalIgnoreCase)
        {
            "tblcase.case_date_raw",
            "tblcase.case_date"
        };

        /// <summary>
        /// Order matters: ParseStoredDate takes the first of these fields that holds a parsable
        /// date, so the raw value wins over case_date.
        /// </summary>
        private static readonly string[] CaseDateFields = { "tblcase.case_date_raw", "tblcase.case_date" };

        /// <summary>
        /// FindByJudgementId tries these fields in this order, and the first field that yields a
        /// hit decides the result.
        /// </summary>
        private static readonly string[] JudgementIdFields = {
            "tblcase.judgement_id",
            "tbljudgement.judgement_id",
            "tbljudgementtext.JudgementID"
        };

        // The fields whose terms spelling corrections are counted in.
        private static readonly string[] SpellFields = {
            "tbljudgementtext.JudgementText",
            "tbljudgementtext.HeadNote",
            "tblcase.case_topic",
            "tblcase.applicant_name",
            "tblcase.respondent_name",
            "tblcase.judges",
            "tblcase.advocate_appered"
        };

        // Analysed fields whose words are offered as the user types.
        private static readonly string[] SuggestWordFields = {
            "tblcase.case_topic",
            "tblcase.applicant_name",
            "tblcase.respondent_name",
            "tblcase.judges",
            "tblcase.advocate_appered",
            "tblcase.case_law",
            "tbljudgementtext.HeadNote"
        };

        // Raw fields offer whole names with their stored capitals, even for a lower-case prefix.
        private static readonly string[] SuggestRawFields = {
            "tblcase.case_topic_raw",
            "tblcase.applicant_name_raw",
            "tblcase.respondent_name_raw",
            "tblcase.case_number_raw",
            "tblcase.judges_raw",
            "tblcase.advocate_appered_raw",
            "tblcase.court_raw",
            "tblcase.case_law_raw"
        };

        public LuceneSearchService(IExceptionLogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// True when at least one index path is configured. It does not open or check the folders,
        /// so GetReader can still fail on a path that will not open.
        /// </summary>
        public bool IndexExists => AppConstants.GetLuceneIndexPaths().Count > 0;

        /// <summary>
        /// Trims the query, strips stop words and parses it, then reorders hits by case date,
        /// newest first, with score only breaking ties. Returns an empty result for blank input or
        /// input made only of stop words, and throws when no index path exists.
        /// </summary>
        public SearchResult FreeTextSearch(string query, int maxResults = 100, IReadOnlyList<string>? fields = null)
        {
            if (string.IsNullOrWhiteSpace(query))
                return new SearchResult();

            if (!IndexExists)
                throw new InvalidOperationException(
                    $"No search index found at:\n{AppConstants.LuceneIndexPath}");

            var strippedQuery = SearchStopWords.StripFromQuery(query.Trim());
            if (string.IsNullOrWhiteSpace(strippedQuery))
                return new SearchResult();

            var sw = Stopwatch.StartNew();
            // An empty field list is treated like null and falls back to SearchFields.
            string[] queryFields = fields != null && fields.Count > 0
                ? fields.ToArray()
                : SearchFields;

            lock (_gate)
            {
                var searcher = new IndexSearcher(GetReader());
                var q = BuildQuery(strippedQuery, queryFields);
                // The pool is wider than what was asked for because the final order is by date,
                // not score, and a newer case may score below the top maxResults. With maxResults
                // 100 the pool is 4000; with 5000 it is 5000.
                var fetchAll = Math.Max(maxResults, 4000);
                var hits = searcher.Search(q, fetchAll);
                var ranked = new List<(ScoreDoc Doc, DateTime Order)>(hits.ScoreDocs.Length);
                foreach (var scoreDoc in hits.ScoreDocs)
                {
                    // Only the date fields are loaded here; the full document is read later, and
                    // only for the hits that are kept.
                    var doc = searcher.Doc(scoreDoc.Doc, DateFieldsToLoad);
                    ranked.Add((scoreDoc, ParseCaseDate(doc)));
                }

                var picked = new List<SearchHit>(Math.Min(maxResults, ranked.Count));
                // Documents with no parsable date carry DateTime.MinValue and fall to the end.
                // Take(Math.Max(1, maxResults)) keeps at least one hit even for a zero or negative
                // maxResults.
                foreach (var item in ranked
                    .OrderByDescending(x => x.Order)
                    .ThenByDescending(x => x.Doc.Score)
                    .Take(Math.Max(1, maxResults)))
                    picked.Add(MapDocument(searcher.Doc(item.Doc.Doc), item.Doc.Score));

                sw.Stop();

                // TotalHits counts every match in the index, not just the hits returned.
                return new SearchResult
                {
                    TotalHits = hits.TotalHits,
                    ElapsedMilliseconds = sw.ElapsedMilliseconds,
                    Hits = picked
                };
            }
        }

        /// <summary>
        /// Builds one BooleanQuery from the filled criteria fields and returns hits in plain score
        /// order, unlike FreeTextSearch. Null or empty criteria give an empty result.
        /// </summary>
        public SearchResult AdvancedSearch(AdvancedSearchCriteria criteria, int maxResults = 200)
        {
            if (criteria == null || criteria.IsEmpty)
                return new SearchResult();

            if (!IndexExists)
                throw new InvalidOperationException(
                    $"No search index found at:\n{AppConstants.LuceneIndexPath}");

            var sw = Stopwatch.StartNew();

            lock (_gate)
            {
                var searcher = new IndexSearcher(GetReader());
                var q = BuildAdvancedQuery(criteria);
                // A maxResults below 1 is raised to 1.
                var hits = searcher.Search(q, Math.Max(1, maxResults));
                var list = new List<SearchHit>(hits.ScoreDocs.Length);
                foreach (var scoreDoc in hits.ScoreDocs)
                    list.Add(MapDocument(searcher.Doc(scoreDoc.Doc), scoreDoc.Score));

                sw.Stop();

                return new SearchResult
                {
                    TotalHits = hits.TotalHits,
                    ElapsedMilliseconds = sw.ElapsedMilliseconds,
                    Hits = list
                };
            }
        }

        /// <summary>
        /// Each non-blank criterion becomes one clause over its own fields. MatchAll makes every
        /// clause required. Otherwise each clause is optional, and a BooleanQuery of only SHOULD
        /// clauses needs a document to match at least one of them.
        /// </summary>
        private Query BuildAdvancedQuery(AdvancedSearchCriteria c)
        {
            var occur = c.MatchAll ? Occur.MUST : Occur.SHOULD;
            var root = new BooleanQuery();

            AddClause(root, occur, c.AnyText, new[]
            {
                "tblcase.case_topic", "tbljudgementtext.HeadNote",
                "tbljudgementtext.JudgementText", "tblcase.LongNote"
            });
            AddClause(root, occur, c.Applicant, new[] { "tblcase.applicant_name" });
            AddClause(root, occur, c.Respondent, new[] { "tblcase.respondent_name" });
            AddClause(root, occur, c.Court, new[] { "tblcase.court" });
            AddClause(root, occur, c.Judge, new[] { "tblcase.judges" });
            AddClause(root, occur, c.Advocate, new[] { "tblcase.advocate_appered" });
            AddClause(root, occur, c.CaseNumber, new[] { "tblcase.case_number" });
            AddClause(root, occur, c.Citation, new[] { "tblcase.case_ref" });
            AddClause(root, occur, c.CaseType, new[] { "tblcase.case_type" });
            AddClause(root, occur, c.Year, new[] { "tblcase.YearOfCase" });
            AddClause(root, occur, c.HeadNote, new[] { "tbljudgementtext.HeadNote" });

            // There are no clauses when every filled value was only stop words or failed to parse;
            // the query then matches every document.
            return root.Clauses.Count > 0 ? root : new MatchAllDocsQuery();
        }

        /// <summary>
        /// Skips blank values, values made only of stop words, and values ParseFieldValue could not
        /// parse, so a bad criterion drops out instead of failing the search.
        /// </summary>
        private void AddClause(BooleanQuery root, Occur occur, string? value, string[] fields)
        {
            if (string.IsNullOrWhiteSpace(value))
                return;

            var stripped = SearchStopWords.StripFromQuery(value);
            if (string.IsNullOrWhiteSpace(stripped))
                return;

            var q = ParseFieldValue(stripped, fields);
            if (q != null)
                root.Add(q, occur);
        }

        /// <summary>
        /// Within one criterion the words are ANDed: Applicant "state kerala" needs both words in
        /// tblcase.applicant_name. If the raw text has bad syntax, a fully escaped copy is tried;
        /// if that also fails, null is returned.
        /// </summary>
        private Query? ParseFieldValue(string value, string[] fields)
        {
            var parser = new MultiFieldQueryParser(Version, fields, _analyzer)
            {
                DefaultOperator = Operator.AND,
                AllowLeadingWildcard = true
            };
            try
            {
                return parser.Parse(value);
            }
            catch (ParseException)
            {
                try
                {
                    return parser.Parse(QueryParser.Escape(value));
                }
                catch (ParseException)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Treats the highest document numbers as the latest and walks down, skipping deleted
        /// documents, until count hits are found; no date is consulted. Scores are 0 because
        /// nothing was searched.
        /// </summary>
        public IReadOnlyList<SearchHit> GetLatest(int count = 5)
        {
            if (count <= 0 || !IndexExists)
                return Array.Empty<SearchHit>();

            lock (_gate)
            {
                var reader = GetReader();
                // Null live docs means the index has no deletions, so every number below MaxDoc is
                // live.
                var liveDocs = MultiFields.GetLiveDocs(reader);
                var list = new List<SearchHit>(count);
                for (var i = reader.MaxDoc - 1; i >= 0 && list.Count < count; i--)
                {
                    if (liveDocs != null && !liveDocs.Get(i))
                        continue;
                    list.Add(MapDocument(reader.Document(i), 0f));
                }

                return list;
            }
        }

        /// <summary>
        /// Latest by case date — only stored date fields are loaded per document (no case_topic /
        /// judgement text), and only a bounded recent window is scanned for speed.
        /// </summary>
        public IReadOnlyList<SearchHit> GetLatestByCaseDate(int count = 20)
        {
            if (count <= 0 || !IndexExists)
                return Array.Empty<SearchHit>();

            var dateFields = new HashSet<string>(CaseDateFields);

            lock (_gate)
            {
                var reader = GetReader();
                var liveDocs = MultiFields.GetLiveDocs(reader);
                var ranked = new List<(int DocId, DateTime Order)>(Math.Min(CaseDateScanWindow, reader.MaxDoc));
                var scanned = 0;

                // Walks from the highest document number down, so the window covers the most
                // recently added documents; only the date fields are read in this pass.
                for (var i = reader.MaxDoc - 1; i >= 0 && scanned < CaseDateScanWindow; i--)
                {
                    if (liveDocs != null && !liveDocs.Get(i))
                        continue;

                    var doc = reader.Document(i, dateFields);
                    ranked.Add((i, ParseCaseDate(doc)));
                    scanned++;
                }

                // Sorts by calendar day only, with the time dropped, and cases on the same day go
                // to the higher document number. Undated documents sort as DateTime.MinValue,
                // after all dated ones.
                var top = ranked
                    .OrderByDescending(x => x.Order.Date)
                    .ThenByDescending(x => x.DocId)
                    .Take(count);

                var list = new List<SearchHit>(count);
                // Full documents are loaded only for the chosen count.
                foreach (var item in top)
                    list.Add(MapDocument(reader.Document(item.DocId), 0f));

                return list;
            }
        }

        private static DateTime ParseCaseDate(Document doc) =>
            ParseStoredDate(doc, CaseDateFields);

        /// <summary>
        /// Returns the date from the first listed field that is non-blank and parses. Returns
        /// DateTime.MinValue when none does, and callers sort that value as the oldest.
        /// </summary>
        private static DateTime ParseStoredDate(Document doc, IEnumerable<string> fields)
        {
            foreach (var field in fields)
            {
                var val = doc.Get(field);
                if (string.IsNullOrWhiteSpace(val))
                    continue;
                if (TryParseIndexDate(val, out var dt))
                    return dt;
            }

            return DateTime.MinValue;
        }

        /// <summary>
        /// Tries the fixed formats first with invariant culture, so "05-03-2020" means 5 March 2020
        /// whatever the machine's settings. Next comes a general invariant parse, and last the
        /// current culture. The value is trimmed only for the exact pass.
        /// </summary>
        private static bool TryParseIndexDate(string value, out DateTime dt)
        {
            var formats = new[]
            {
                "dd-MM-yyyy", "dd/MM/yyyy", "yyyy-MM-dd",
                "dd-MM-yyyy HH:mm:ss", "yyyy-MM-dd HH:mm:ss",
                "dd-MM-yyyy HH:mm:ss.fff", "yyyy-MM-ddTHH:mm:ss"
            };
            if (DateTime.TryParseExact(value.Trim(), formats, System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.None, out dt))
                return true;
            return DateTime.TryParse(value, System.Globalization.CultureInfo.InvariantCulture,
                       System.Globalization.DateTimeStyles.None, out dt) ||
                   DateTime.TryParse(value, out dt);
        }

        /// <summary>
        /// Scans every live document, reading only tblcase.ModifiedDate_raw, and returns the latest
        /// date that parses. Returns null when none parses or no index exists. The cost grows with
        /// the whole index, not a window.
        /// </summary>
        public DateTime? GetMaxCaseModifiedDate()
        {
            if (!IndexExists)
                return null;

            // The index stores a column's value only in its "_raw" field.
            const string modifiedField = "tblcase.ModifiedDate_raw";
            var wantedFields = new HashSet<string> { modifiedField };

            lock (_gate)
            {
                var reader = GetReader();
                var liveDocs = MultiFields.GetLiveDocs(reader);
                DateTime? max = null;
                for (var i = 0; i < reader.MaxDoc; i++)
                {
                    if (liveDocs != null && !liveDocs.Get(i))
                        continue;

                    // Load only ModifiedDate — avoids reading full judgement text per document.
                    var doc = reader.Document(i, wantedFields);
                    var raw = doc.Get(modifiedField);
                    if (string.IsNullOrWhiteSpace(raw))
                        continue;
                    // Unlike TryParseIndexDate, this tries the current culture before the
                    // invariant one, so an ambiguous value such as "03/05/2020" follows the
                    // machine's settings.
                    if (DateTime.TryParse(raw, out var dt) ||
                        DateTime.TryParse(raw, System.Globalization.CultureInfo.InvariantCulture,
                            System.Globalization.DateTimeStyles.None, out dt))
                    {
                        if (max == null || dt > max.Value)
                            max = dt;
                    }
                }

                return max;
            }
        }

        /// <summary>
        /// Looks the id up as a single exact term, not through the analyzer, so it must equal the
        /// indexed term apart from the spaces Trim removes. Each field in JudgementIdFields is
        /// tried in turn and the first hit is returned; null when none match.
        /// </summary>
        public SearchHit? FindByJudgementId(string judgementId)
        {
            if (string.IsNullOrWhiteSpace(judgementId) || !IndexExists)
                return null;

            var id = judgementId.Trim();
            lock (_gate)
            {
                var searcher = new IndexSearcher(GetReader());
                foreach (var field in JudgementIdFields)
                {
                    var termQuery = new TermQuery(new Term(field, id));
                    var hits = searcher.Search(termQuery, 1);
                    if (hits.ScoreDocs.Length > 0)
                        return MapDocument(searcher.Doc(hits.ScoreDocs[0].Doc), hits.ScoreDocs[0].Score);
                }

                return null;
            }
        }

        /// <summary>
        /// Turns a stored document into a SearchHit: values with bytes go to BinaryFields and the
        /// rest go to Fields as text. Names are compared case-insensitively, the first value per
        /// name wins, and empty text values are left out.
        /// </summary>
        private static SearchHit MapDocument(Document doc, float score)
        {
            var fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var binary = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);

            foreach (var field in doc.Fields)
            {
                var br = field.GetBinaryValue();
                if (br != null && br.Length > 0)
                {
                    // Judgement PDF/RTF blob
                    if (!binary.ContainsKey(field.Name))
                        binary[field.Name] = CopyBytes(br);
                    continue;
                }

                // Metadata: stored string values only (ValuesStored=STRING). Never read
                // BytesRefValue as UTF-8 — that surfaces "System.Byte[]" in Title and Jud. Date.
                if (fields.ContainsKey(field.Name))
                    continue;

                var text = ReadStringField(field);
                if (!string.IsNullOrEmpty(text))
                    fields[field.Name] = text;
            }

            return new SearchHit { Score = score, Fields = fields, BinaryFields = binary };
        }

        /// <summary>
        /// Prefers the stored string. When that is empty or the literal "System.Byte[]", it falls
        /// back to the numeric value as text, and to an empty string, which MapDocument drops, if
        /// there is none.
        /// </summary>
        private static string ReadStringField(IIndexableField field)
        {
            var str = field.GetStringValue();
            if (!string.IsNullOrEmpty(str) && !IsInvalidStoredValue(str))
                return str;

            // Legacy indexes: non-neutral MetaFields wrote Convert.ToString(byte[]) as StringValue.
            var num = field.GetNumericValue();
            return num?.ToString() ?? string.Empty;
        }

        private static bool IsInvalidStoredValue(string value) =>
            value == "System.Byte[]";

        /// <summary>
        /// A BytesRef is a slice of Bytes starting at Offset, so only Length bytes from there are
        /// copied: Offset 10 with Length 4 copies Bytes[10..13].
        /// </summary>
        private static byte[] CopyBytes(BytesRef bytesRef)
        {
            var copy = new byte[bytesRef.Length];
            Buffer.BlockCopy(bytesRef.Bytes, bytesRef.Offset, copy, 0, bytesRef.Length);
            return copy;
        }

        /// <summary>
        /// Words are ORed by default, and phrases need their words side by side (slop 0). There are
        /// three attempts: the raw text, then EscapePreservingQuotes, then fully escaped text. A
        /// ParseException from the last attempt reaches the caller.
        /// </summary>
        private Query BuildQuery(string raw, string[] fields)
        {
            var parser = new MultiFieldQueryParser(Version, fields, _analyzer)
            {
                DefaultOperator = Operator.OR,
                AllowLeadingWildcard = true,
                PhraseSlop = 0
            };
            // Parse user syntax first (AND/OR/NOT, -term, "exact phrase") so "A AND B" still works.
            // Quoted segments are not escaped in the repaired query so phrases keep working.
            try
            {
                return parser.Parse(raw);
            }
            catch (ParseException)
            {
                try
                {
                    var repaired = EscapePreservingQuotes(raw);
                    return parser.Parse(repaired);
                }
                catch (ParseException)
                {
                    return parser.Parse(QueryParser.Escape(raw));
                }
            }
        }

        /// <summary>
        /// Escape Lucene special chars outside quotes; keep "quoted phrases" intact for PhraseQuery.
        /// Handles apostrophes and unbalanced quotes via fallback escape.
        /// </summary>
        private static string EscapePreservingQuotes(string raw)
        {
            // Any straight, left or right double quote can open or close a pair, so a phrase in
            // curly quotes becomes a straight-quoted phrase. Example: rent: "fair rent" (x gives
            // rent\: "fair rent" \(x.
            var pattern = new System.Text.RegularExpressions.Regex("[\"“”]([^\"“”]+)[\"“”]");
            var lastIndex = 0;
            var sb = new System.Text.StringBuilder();

            foreach (System.Text.RegularExpressions.Match m in pattern.Matches(raw))
            {
                sb.Append(QueryParser.Escape(raw.Substring(lastIndex, m.Index - lastIndex)));
                var phrase = m.Groups[1].Value.Trim();
                // A quoted run of spaces trims to nothing and is dropped instead of emitting an
                // empty phrase.
                if (phrase.Length > 0)
                    sb.Append('"').Append(phrase).Append('"');
                lastIndex = m.Index + m.Length;
            }

            // Text after the last pair, including any unmatched quote, is escaped.
            sb.Append(QueryParser.Escape(raw.Substring(lastIndex)));
            return sb.ToString();
        }

        /// <summary>
        /// Splits on whitespace and asks SuggestWord about each token; tokens with no correction
        /// are kept as typed. Returns the rebuilt string only if at least one token changed,
        /// otherwise null. Errors are logged and give null.
        /// </summary>
        public string? SuggestCorrection(string query)
        {
            if (string.IsNullOrWhiteSpace(query) || !IndexExists)
                return null;

            var tokens = query.Split(new[] { ' ', '\t', '\r', '\n' },
                StringSplitOptions.RemoveEmptyEntries);
            if (tokens.Length == 0)
                return null;

            try
            {
                lock (_gate)
                {
                    var reader = GetReader();
                    var anyChange = false;
                    var corrected = new string[tokens.Length];
                    for (var i = 0; i < tokens.Length; i++)
                    {
                        var fix = SuggestWord(reader, tokens[i]);
                        if (fix != null)
                        {
                            corrected[i] = fix;
                            anyChange = true;
                        }
                        else
                        {
                            corrected[i] = tokens[i];
                        }
                    }

                    return anyChange ? string.Join(" ", corrected) : null;
                }
            }
            catch (Exception ex)
            {
                _logger.Log(ex, nameof(LuceneSearchService));
                return null;
            }
        }

        /// <summary>
        /// Matches phrases that <b>start with</b> the typed text.
        /// </summary>
        public IReadOnlyList<string> GetPrefixSuggestions(string query, int maxResults = 10)
        {
            // Completes only the last word of the query. Example: "state of Ra" gives prefix "Ra"
            // and prior "state of ", and a single-word term "rajasthan" comes back as "state of
            // Rajasthan". Terms containing a space come back alone, without the prior text.
            // Prefixes shorter than two characters, or that SearchStopWords.Contains reports, give
            // nothing.
            if (string.IsNullOrWhiteSpace(query) || !IndexExists)
                return Array.Empty<string>();

            var trimmed = query.Trim();
            var lastSpace = trimmed.LastIndexOf(' ');
            var prefixPart = lastSpace >= 0 ? trimmed[(lastSpace + 1)..] : trimmed;
            var prior = lastSpace >= 0 ? trimmed[..(lastSpace + 1)] : string.Empty;

            if (prefixPart.Length < 2 || SearchStopWords.Contains(prefixPart))
                return Array.Empty<string>();

            // maxResults is clamped to the range 1 to 25.
            if (maxResults < 1) maxResults = 1;
            if (maxResults > 25) maxResults = 25;

            try
            {
                lock (_gate)
                {
                    var reader = GetReader();
                    // Maps each term to its highest document frequency across fields; the comparer
                    // merges spellings that differ only in case into one entry.
                    var seen = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                    var lowerPrefix = prefixPart.ToLowerInvariant();

                    // Analysed fields are searched with the lower-cased prefix, reading at most 80
                    // terms per field.
                    foreach (var field in SuggestWordFields)
                        CollectPrefixTerms(reader, field, lowerPrefix, seen, 80);

                    // Raw captions for Title / Applicant / Respondent / etc. — case variants
                    foreach (var field in SuggestRawFields)
                    {
                        // Raw fields keep capitals, so the prefix is tried as typed, in lower case
                        // and in title case, reading up to 60 terms per variant.
                        foreach (var variant in PrefixCaseVariants(prefixPart))
                            CollectPrefixTerms(reader, field, variant, seen, 60);
                    }

                    if (seen.Count == 0)
                        return Array.Empty<string>();

                    // Most frequent first, then shorter, then alphabetical. Distinct runs after
                    // the prior text is added, so duplicate completions collapse before Take.
                    return seen
                        .OrderByDescending(kv => kv.Value)
                        .ThenBy(kv => kv.Key.Length)
                        .ThenBy(kv => kv.Key, StringComparer.OrdinalIgnoreCase)
                        .Select(kv =>
                        {
                            var term = kv.Key;
                            if (term.IndexOf(' ') < 0 && prior.Length > 0)
                                return prior + MatchCase(prefixPart, term);
                            return term;
                        })
                        .Distinct(StringComparer.OrdinalIgnoreCase)
                        .Take(maxResults)
                        .ToList();
                }
            }
            catch (Exception ex)
            {
                _logger.Log(ex, nameof(LuceneSearchService));
                return Array.Empty<string>();
            }
        }

        /// <summary>
        /// Yields the prefix, its lower-case form and a first-letter-capital form, skipping
        /// repeats: "SMITH" yields "SMITH", "smith", "Smith", while "smith" yields "smith",
        /// "Smith".
        /// </summary>
        private static IEnumerable<string> PrefixCaseVariants(string prefix)
        {
            yield return prefix;
            var lower = prefix.ToLowerInvariant();
            if (!string.Equals(prefix, lower, StringComparison.Ordinal))
                yield return lower;
            if (prefix.Length > 0)
            {
                var title = char.ToUpperInvariant(prefix[0]) + lower[1..];
                if (!string.Equals(prefix, title, StringComparison.Ordinal) &&
                    !string.Equals(lower, title, StringComparison.Ordinal))
                    yield return title;
            }
        }

        /// <summary>
        /// Terms are kept in sorted order, so SeekCeil lands on the first term not below prefix.
        /// The loop walks forward until a term no longer starts with the prefix (ordinal,
        /// case-sensitive) or scanLimit terms have been seen. Terms over 100 characters count
        /// against the limit but are not kept.
        /// </summary>
        private static void CollectPrefixTerms(
            IndexReader reader,
            string field,
            string prefix,
            Dictionary<string, int> scored,
            int scanLimit)
        {
            if (string.IsNullOrEmpty(prefix))
                return;

            Terms? terms;
            try
            {
                // Any failure reading the field's terms is treated as the field being absent.
                terms = MultiFields.GetTerms(reader, field);
            }
            catch
            {
                return;
            }

            if (terms == null)
                return;

            var termsEnum = terms.GetEnumerator();
            var seek = termsEnum.SeekCeil(new BytesRef(prefix));
            // END means every term in the field sorts before the prefix.
            if (seek == TermsEnum.SeekStatus.END)
                return;

            var scanned = 0;
            do
            {
                var bytes = termsEnum.Term;
                if (bytes == null)
                    break;

                var text = bytes.Utf8ToString();
                if (!text.StartsWith(prefix, StringComparison.Ordinal))
                    break;

                if (text.Length >= prefix.Length && text.Length <= 100)
                {
                    var df = termsEnum.DocFreq;
                    if (!scored.TryGetValue(text, out var bestDf) || df > bestDf)
                        scored[text] = df;
                }

                if (++scanned >= scanLimit)
                    break;
            } while (termsEnum.MoveNext());
        }

        /// <summary>
        /// Minimal-memory spellcheck: only runs when the exact term is absent from all
        /// word-searchable indexes; one Edit1 pass; docFreq via per-index reader lookups.
        /// </summary>
        private string? SuggestWord(IndexReader reader, string token)
        {
            // Corrects only tokens that are 3 to 20 letters long once lower-cased, are not stop
            // words, and occur in none of SpellFields. Every candidate one edit away is looked up,
            // and the one with the highest summed document frequency wins. Candidates found
            // nowhere are ignored, so null means no known neighbour.
            var lower = token.ToLowerInvariant();
            if (SearchStopWords.Contains(lower))
                return null;

            if (lower.Length < 3 || lower.Length > 20)
                return null;

            if (!lower.All(char.IsLetter))
                return null;

            // Exact hit → nothing to fix (and no candidate enumeration)
            if (TotalDocFreq(reader, lower) > 0)
                return null;

            string? best = null;
            var bestDf = 0;
            foreach (var candidate in Edits1(lower))
            {
                var df = TotalDocFreq(reader, candidate);
                if (df > bestDf)
                {
                    bestDf = df;
                    best = candidate;
                }
            }

            // MatchCase restores a leading capital: "Kerla" with best "kerala" gives "Kerala".
            return best == null ? null : MatchCase(token, best);
        }

        /// <summary>Sum docFreq across targeted fields only (not MultiFields term merge).</summary>
        private static int TotalDocFreq(IndexReader reader, string term)
        {
            // Frequencies are summed over all SpellFields, so a word common in any one of them
            // counts.
            var total = 0;
            foreach (var field in SpellFields)
            {
                try
                {
                    total += reader.DocFreq(new Term(field, term));
                }
                catch
                {
                    // field not in this index
                }
            }
            return total;
        }

        /// <summary>The letters that spelling candidates are built from.</summary>
        private const string Alphabet = "abcdefghijklmnopqrstuvwxyz";

        /// <summary>
        /// Builds every string one edit from word: each deletion, each swap of neighbours, each
        /// letter replaced by a to z, and each a to z insertion at every position including the
        /// end. For "cat" that is 3 + 2 + 78 + 104 = 187 strings before the set removes duplicates.
        /// The word itself, produced by replacing a letter with itself, is removed at the end.
        /// </summary>
        private static IEnumerable<string> Edits1(string word)
        {
            var seen = new HashSet<string>(StringComparer.Ordinal);
            for (var i = 0; i <= word.Length; i++)
            {
                if (i < word.Length)
                    seen.Add(word.Remove(i, 1));
                if (i < word.Length - 1)
                    seen.Add(word.Substring(0, i) + word[i + 1] + word[i] + word.Substring(i + 2));
                if (i < word.Length)
                {
                    for (var k = 0; k < Alphabet.Length; k++)
                        seen.Add(word.Substring(0, i) + Alphabet[k] + word.Substring(i + 1));
                }
                for (var k = 0; k < Alphabet.Length; k++)
                    seen.Add(word.Substring(0, i) + Alphabet[k] + word.Substring(i));
            }

            seen.Remove(word);
            return seen;
        }

        /// <summary>
        /// Only the first character is adjusted; a lower-case or empty original leaves the
        /// suggestion unchanged.
        /// </summary>
        private static string MatchCase(string original, string suggestion)
        {
            if (original.Length > 0 && char.IsUpper(original[0]))
                return char.ToUpperInvariant(suggestion[0]) + suggestion[1..];
            return suggestion;
        }

        /// <summary>
        /// Disposes the composed reader, each sub-reader and each directory, logging and continuing
        /// past any failure. It then clears the lists, so the next GetReader opens every path
        /// afresh.
        /// </summary>
        public void ReleaseReader()
        {
            lock (_gate)
            {
                try
                {
                    // With one path, _reader is that same sub-reader, so it is skipped here and
                    // disposed once in the loop below.
                    if (_reader != null && !object.ReferenceEquals(_reader,
                            _subReaders.Count == 1 ? _subReaders[0] : null))
                        _reader.Dispose();
                }
                catch (Exception ex)
                {
                    _logger.Log(ex, nameof(LuceneSearchService));
                }
                finally
                {
                    _reader = null;
                }

                foreach (var reader in _subReaders)
                {
                    try
                    {
                        reader.Dispose();
                    }
                    catch (Exception ex)
                    {
                        _logger.Log(ex, nameof(LuceneSearchService));
                    }
                }

                _subReaders.Clear();

                foreach (var dir in _directories)
                {
                    try
                    {
                        dir.Dispose();
                    }
                    catch (Exception ex)
                    {
                        _logger.Log(ex, nameof(LuceneSearchService));
                    }
                }

                _directories.Clear();
            }
        }

        /// <summary>
        /// Callers must hold _gate. On first use it opens every index path. Later calls check each
        /// sub-reader with OpenIfChanged, dispose any reader that was replaced, and rebuild the
        /// composed reader only when something changed or none exists.
        /// </summary>
        private IndexReader GetReader()
        {
            if (_subReaders.Count > 0)
            {
                var anyChange = false;
                for (var i = 0; i < _subReaders.Count; i++)
                {
                    var refreshed = DirectoryReader.OpenIfChanged(_subReaders[i]);
                    if (refreshed == null)
                        continue;
                    _subReaders[i].Dispose();
                    _subReaders[i] = refreshed;
                    anyChange = true;
                }

                if (_reader == null || anyChange)
                {
                    // A MultiReader built with closeSubReaders false is disposed on its own; a
                    // lone sub-reader was already disposed in the loop above.
                    if (_reader is MultiReader oldMulti)
                        oldMulti.Dispose();
                    _reader = ComposeReader();
                }

                return _reader;
            }

            // Paths are read again only here, so a path added later is picked up only after
            // ReleaseReader.
            var paths = AppConstants.GetLuceneIndexPaths();
            if (paths.Count == 0)
                throw new InvalidOperationException(
                    $"No search index found at:\n{AppConstants.LuceneIndexPath}");

            try
            {
                foreach (var path in paths)
                {
                    var dir = FSDirectory.Open(path);
                    _directories.Add(dir);
                    _subReaders.Add(DirectoryReader.Open(dir));
                }
            }
            catch
            {
                // A path that fails to open leaves no partial list behind: what did open is
                // released, and the next search opens every path again.
                ReleaseReader();
                throw;
            }

            _reader = ComposeReader();
            return _reader;
        }

        /// <summary>
        /// One path needs no wrapper. With closeSubReaders false, the sub-readers stay with
        /// _subReaders, which disposes and refreshes them itself.
        /// </summary>
        private IndexReader ComposeReader()
        {
            if (_subReaders.Count == 1)
                return _subReaders[0];

            var readers = _subReaders.ToArray<IndexReader>();
            return new MultiReader(readers, closeSubReaders: false);
        }

        /// <summary>
        /// Releases readers and directories, then the analyzer; any exception is logged instead of
        /// thrown.
        /// </summary>
        public void Dispose()
        {
            try
            {
                ReleaseReader();
                _analyzer?.Dispose();
            }
            catch (Exception ex)
            {
                _logger.Log(ex, nameof(LuceneSearchService));
            }
        }
    }
}
