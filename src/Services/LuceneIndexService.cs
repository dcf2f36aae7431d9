/*
 * Builds Lucene indexes from MySQL rows. Each row becomes one document, and every non-null column
 * is added as tokenized text plus, when short enough, a stored exact-match "_raw" field. The
 * judgement index can run incrementally by filtering the joined case query on a modified-date
 * watermark kept in CaseIndexSyncState. The citation and act indexes reread their whole table
 * through the shared UpdateTableIndex path. Both paths release the matching search reader before
 * and after the IndexWriter's lifetime, replace documents by their id's raw term so reruns
 * overwrite rather than duplicate, and commit only after the last row.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Talromex.Utilities;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Store;
using Lucene.Net.Util;
using MySqlConnector;

namespace Talromex.Services
{
    /// <summary>Creates or replaces Lucene files under the configured judgement or citation index paths.</summary>
    public sealed class LuceneIndexService : ILuceneIndexService
    {
        private const LuceneVersion Version = LuceneVersion.LUCENE_48;
        /// <summary>
        /// Lucene rejects any single indexed term longer than 32766 UTF-8 bytes, so values above
        /// this size cannot go into an untokenized StringField.
        /// </summary>
        private const int MaxRawTermUtf8Bytes = 32766;
        /// <summary>
        /// These names match the table-qualified names built by BuildUniqueFieldNames. The key
        /// field is the "_raw" twin that AddIndexedField creates, so it holds the whole id as one
        /// exact term.
        /// </summary>
        private const string CaseIdField = "tblcase.case_id";
        private const string CaseIdKeyField = "tblcase.case_id_raw";
        private const string ModifiedField = "tblcase.ModifiedDate";

        /// <summary>
        /// This is an inner join, so a case with no matching judgement or judgement text row is
        /// never indexed. The join returns columns of the same name from several tables, which
        /// BuildUniqueFieldNames keeps apart by qualifying them with their table.
        /// </summary>
        private const string JoinDataSql =
            "SELECT * FROM tblcase c ,tbljudgement j,tbljudgementtext t WHERE c.judgement_id=j.judgement_id AND c.judgement_id=t.JudgementID";

        private readonly IExceptionLogger _logger;
        private readonly ILuceneSearchService _searchService;
        private readonly ICitationSearchService _citationService;
        private readonly IActIndexService _actIndexService;

        public LuceneIndexService(
            IExceptionLogger logger,
            ILuceneSearchService searchService,
            ICitationSearchService citationService,
            IActIndexService actIndexService)
        {
            _logger = logger;
            _searchService = searchService;
            _citationService = citationService;
            _actIndexService = actIndexService;
        }

        public int GetPendingUpdateCount()
        {
            return 1;
        }

        /// <summary>
        /// Returns the number of rows written, or 0 when no case changed since the last watermark.
        /// </summary>
        public int UpdateCaseIndexFromMySql(
            IProgress<IndexProgress> progress,
            CancellationToken cancellationToken)
        {
            progress?.Report(new IndexProgress(0, 0, "Connecting to server..."));
            using (var connection = new MySqlConnection(AppConstants.MySqlConnectionString))
            {
                connection.Open();
                progress?.Report(new IndexProgress(0, 0, "Connected. Reading records..."));

                var directory = AppConstants.JudgementIndexWritePath;
                System.IO.Directory.CreateDirectory(directory);

                // A segments file means a committed index exists. Without one, since stays null,
                // every row is read and the writer starts with CREATE.
                bool hasIndex = HasLuceneSegments(directory);
                DateTime? since = hasIndex
                    ? CaseIndexSyncState.Read()
                    : null;
                // When an index exists but the sync state has no date, the latest ModifiedDate
                // already in the index serves as the watermark. If that lookup fails too, since
                // stays null and all rows are reread, but into CREATE_OR_APPEND, so keyed
                // documents are replaced rather than doubled.
                if (hasIndex && since == null)
                    since = TryGetMaxModifiedDate();

                // Rows are selected only when strictly newer than the watermark. A row saved with
                // exactly the watermark time after the last run is therefore not picked up.
                var sql = since.HasValue
                    ? JoinDataSql + " AND c.ModifiedDate > @since"
                    : JoinDataSql;

                // Only this thread may delete files; search uses thread-local readers on the same path.
                _searchService.ReleaseReader();
                AppConstants.InvalidateLuceneIndexPath();

                // The watermark can only move forward. With since = 2020-01-05 and row dates
                // 2020-01-06 and 2020-01-04, maxModified ends at 2020-01-06.
                var maxModified = since ?? DateTime.MinValue;
                int updated = 0;
                try
                {
                    using (Lucene.Net.Store.Directory indexDir = FSDirectory.Open(directory))
                    {
                        using (var analyzer = new StandardAnalyzer(Version))
                        {
                            var config = new IndexWriterConfig(Version, analyzer)
                            {
                                OpenMode = hasIndex ? OpenMode.CREATE_OR_APPEND : OpenMode.CREATE
                            };
                            using (var writer = new IndexWriter(indexDir, config))
                            {
                                try
                                {
                                    // A CommandTimeout of 0 means no time limit, since a full read
                                    // of the joined tables can run long.
                                    using (var command = new MySqlCommand(sql, connection) { CommandTimeout = 0 })
                                    {
                                        // The @since parameter is bound only when the SQL above
                                        // contains it, so both branches stay consistent.
                                        if (since.HasValue)
                                            command.Parameters.AddWithValue("@since", since.Value);
                                        using (MySqlDataReader reader = command.ExecuteReader())
                                        {
                                            var fieldNames = BuildUniqueFieldNames(reader);
                                            // FindIndex returns -1 when no column is named
                                            // tblcase.case_id. In that case caseKey stays empty
                                            // and every row is added with AddDocument.
                                            var caseIdOrdinal = Array.FindIndex(
                                                fieldNames,
                                                n => n.Equals(CaseIdField, StringComparison.OrdinalIgnoreCase));
                                            // If no ModifiedDate column is found, maxModified
                                            // never grows and the sync state is never written.
                                            var modifiedOrdinal = Array.FindIndex(
                                                fieldNames,
                                                n => n.Equals(ModifiedField, StringComparison.OrdinalIgnoreCase));

                                            while (reader.Read())
                                            {
                                                // Cancelling throws before Commit and rolls the
                                                // writer back, so the sync state below is not
                                                // advanced and the next run reads the same rows
                                                // again.
                                                cancellationToken.ThrowIfCancellationRequested();

                                                var doc = new Document();
                                                string caseKey = string.Empty;
                                                for (int i = 0; i < reader.FieldCount; i++)
                                                {
                                                    // Null columns add no field, so a document lacks any
                                                    // field whose value was null.
                                                    if (reader.IsDBNull(i))
                                                        continue;

                                                    var text = BlobText.ToText(reader.GetValue(i));
                                                    AddIndexedField(doc, fieldNames[i], text);

                                                    if (i == caseIdOrdinal)
                                                        caseKey = text;
                                                }

                                                if (modifiedOrdinal >= 0 && !reader.IsDBNull(modifiedOrdinal))
                                                {
                                                    var modified = reader.GetDateTime(modifiedOrdinal);
                                                    if (modified > maxModified)
                                                        maxModified = modified;
                                                }

                                                // A row with no id has no key to replace later. It
                                                // is appended, and a later run appends it again. A
                                                // row with an id first deletes every document whose
                                                // raw id term equals the same text.
                                                if (string.IsNullOrEmpty(caseKey))
                                                    writer.AddDocument(doc);
                                                else
                                                    writer.UpdateDocument(new Term(CaseIdKeyField, caseKey), doc);

                                                updated++;
                                                // The second number stays 0 while the total is
                                                // unknown. It equals the running count once reading
                                                // ends.
                                                progress?.Report(new IndexProgress(updated, 0,
                                                    $"Judgement: indexed {updated:N0} record(s)..."));
                                            }

                                            progress?.Report(new IndexProgress(updated, updated,
                                                "Committing judgement index..."));
                                            writer.Commit();
                                        }
                                    }
                                }
                                catch
                                {
                                    // Disposing a writer commits what it holds, so a cancelled
                                    // or failed update is rolled back and the index stays as it
                                    // was.
                                    writer.Rollback();
                                    throw;
                                }
                            }
                        }
                    }
                }
                finally
                {
                    _searchService.ReleaseReader();
                    AppConstants.InvalidateLuceneIndexPath();
                }

                // The watermark is saved only after a successful commit and only when at least one
                // row with a date was read. An empty or failed run leaves the previous state in
                // place.
                if (updated > 0 && maxModified > DateTime.MinValue)
                    CaseIndexSyncState.Write(maxModified);

                progress?.Report(new IndexProgress(updated, updated,
                    $"Judgement: indexed {updated:N0} document(s)."));
                return updated;
            }
        }

        /// <summary>
        /// Any exception from the search service is logged and turned into null, so a bad or
        /// unreadable index does not stop the update.
        /// </summary>
        private DateTime? TryGetMaxModifiedDate()
        {
            try
            {
                return _searchService.GetMaxCaseModifiedDate();
            }
            catch (Exception ex)
            {
                _logger.Log(ex, nameof(LuceneIndexService));
                return null;
            }
        }

        private static bool HasLuceneSegments(string directory) =>
            System.IO.Directory.Exists(directory) &&
            System.IO.Directory.GetFiles(directory, "segments*").Length > 0;

        /// <summary>
        /// The citation index has no watermark, so each run reads every citation row and replaces
        /// documents keyed by citation_id.
        /// </summary>
        public int UpdateCitationIndexFromMySql(
            IProgress<IndexProgress> progress,
            CancellationToken cancellationToken) =>
            UpdateTableIndex(
                "SELECT * FROM tblcitation",
                AppConstants.CitationIndexPath,
                "tblcitation.citation_id",
                "tblcitation.citation_id_raw",
                "Citation",
                () => _citationService.ReleaseReader(),
                progress,
                cancellationToken);

        public int UpdateActsIndexFromMySql(
            IProgress<IndexProgress> progress,
            CancellationToken cancellationToken) =>
            UpdateTableIndex(
                "SELECT * FROM tblact",
                AppConstants.ActsIndexPath,
                "tblact.act_id",
                "tblact.act_id_raw",
                "Acts",
                () => _actIndexService.ReleaseReader(),
                progress,
                cancellationToken);

        /// <summary>
        /// Shared by the citation and act indexes. Each call reads the whole result of sql and
        /// opens the folder with CREATE_OR_APPEND, which creates the index on first use. Documents
        /// are replaced by the raw id term, so a rerun refreshes existing entries. Rows removed
        /// from the table are not deleted from the index.
        /// </summary>
        private int UpdateTableIndex(
            string sql,
            string indexFolder,
            string idField,
            string idKeyField,
            string label,
            Action releaseReader,
            IProgress<IndexProgress> progress,
            CancellationToken cancellationToken)
        {
            progress?.Report(new IndexProgress(0, 0, $"Connecting to server ({label})..."));
            using (var connection = new MySqlConnection(AppConstants.MySqlConnectionString))
            {
                connection.Open();
                progress?.Report(new IndexProgress(0, 0, $"Reading {label} records..."));

                System.IO.Directory.CreateDirectory(indexFolder);

                // Only this thread may delete/recreate files; search also uses FSDirectory.
                releaseReader();

                int total = 0;
                try
                {
                    using (Lucene.Net.Store.Directory directory = FSDirectory.Open(indexFolder))
                    using (var analyzer = new StandardAnalyzer(Version))
                    {
                        var config = new IndexWriterConfig(Version, analyzer)
                        {
                            OpenMode = OpenMode.CREATE_OR_APPEND
                        };
                        using (var writer = new IndexWriter(directory, config))
                        {
                            try
                            {
                                using (var command = new MySqlCommand(sql, connection) { CommandTimeout = 0 })
                                using (MySqlDataReader reader = command.ExecuteReader())
                                {
                                    var fieldNames = BuildUniqueFieldNames(reader);
                                    // When the id column is absent, idOrdinal is -1 and every row
                                    // is appended without a key.
                                    int idOrdinal = Array.FindIndex(
                                        fieldNames,
                                        n => n.Equals(idField, StringComparison.OrdinalIgnoreCase));

                                    while (reader.Read())
                                    {
                                        cancellationToken.ThrowIfCancellationRequested();

                                        var doc = new Document();
                                        var idValue = string.Empty;
                                        for (int i = 0; i < reader.FieldCount; i++)
                                        {
                                            if (reader.IsDBNull(i))
                                                continue;

                                            var text = BlobText.ToText(reader.GetValue(i));
                                            AddIndexedField(doc, fieldNames[i], text);
                                            if (i == idOrdinal)
                                                idValue = text;
                                        }

                                        if (string.IsNullOrEmpty(idValue))
                                            writer.AddDocument(doc);
                                        else
                                            writer.UpdateDocument(new Term(idKeyField, idValue), doc);

                                        total++;
                                        progress?.Report(new IndexProgress(total, 0,
                                            $"{label}: indexed {total:N0} record(s)..."));
                                    }

                                    progress?.Report(new IndexProgress(total, total, $"Committing {label} index..."));
                                    writer.Commit();
                                }
                            }
                            catch
                            {
                                // Disposing a writer commits what it holds, so a cancelled or failed
                                // update is rolled back and the index stays as it was.
                                writer.Rollback();
                                throw;
                            }
                        }
                    }
                }
                finally
                {
                    // releaseReader runs again after the writer is disposed, on both success and
                    // failure, whatever the commit outcome.
                    releaseReader();
                }

                progress?.Report(new IndexProgress(total, total,
                    $"{label}: indexed {total:N0} document(s)."));
                return total;
            }
        }

        /// <summary>
        /// Returns one name per column, qualified as table.column where the schema gives a base
        /// table. Repeats, matched case-insensitively, get a numeric suffix. Three columns
        /// resolving to "t.x" become "t.x", "t.x_1" and "t.x_2", because each repeat raises the
        /// stored count by one before it is appended.
        /// </summary>
        private static string[] BuildUniqueFieldNames(MySqlDataReader reader)
        {
            var names = new string[reader.FieldCount];
            ReadOnlyCollection<DbColumn> schema = reader.GetColumnSchema();
            var seen = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

            for (int i = 0; i < reader.FieldCount; i++)
            {
                string alias = reader.GetName(i);
                // The schema may report fewer columns or an empty base table, for example for
                // computed expressions. The bare alias is then used instead.
                string table = i < schema.Count ? schema[i].BaseTableName : null;
                var qualified = string.IsNullOrEmpty(table) ? alias : table + "." + alias;

                if (seen.TryGetValue(qualified, out int occurrence))
                {
                    seen[qualified] = occurrence + 1;
                    qualified = $"{qualified}_{occurrence + 1}";
                }
                else
                {
                    seen[qualified] = 0;
                }

                names[i] = qualified;
            }

            return names;
        }

        /// <summary>
        /// TextField splits the value into searchable tokens but stores nothing. The StringField is
        /// the single stored copy and the exact-match term used as the update key. A value over the
        /// byte limit is therefore searchable by words only: it is neither stored nor usable as a
        /// key.
        /// </summary>
        private static void AddIndexedField(Document doc, string fieldName, string value)
        {
            doc.Add(new TextField(fieldName, value, Field.Store.NO));
            if (Encoding.UTF8.GetByteCount(value) <= MaxRawTermUtf8Bytes)
                doc.Add(new StringField(fieldName + "_raw", value, Field.Store.YES));
        }
    }
}
