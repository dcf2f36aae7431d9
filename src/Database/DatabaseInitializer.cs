/*
 * Prepares the local SQLite database on each launch: EnsureCreated makes the folders, replays the
 * schema script, then applies in-code migrations, in that order. ExecuteScript reads the script
 * from beside the executable or from the working directory, cuts it into statements with
 * SplitStatements and runs every statement except INSERTs, ignoring "already exists" errors so the
 * same script can run against an existing database. RunMigrations opens its own connection, adds
 * the ClientID column and its index when missing, links older cases to client rows, and deletes a
 * fixed list of sample rows once, guarded by a marker file. Both connections use
 * AppConstants.ConnectionString and switch on foreign keys first.
 */
using System;
using System.Data.Common;
using System.IO;
using Talromex.Utilities;
using Microsoft.Data.Sqlite;

namespace Talromex.Database
{
    public sealed class DatabaseInitializer : IDatabaseInitializer
    {
        /// <summary>
        /// The order matters: the migrations expect the tables the script creates, and the marker
        /// file written during migration goes into the database directory made here.
        /// </summary>
        public void EnsureCreated()
        {
            // CreateDirectory returns without error when the folder already exists, so these calls
            // can repeat on every launch.
            Directory.CreateDirectory(AppConstants.DatabaseDirectory);
            Directory.CreateDirectory(AppConstants.ClientDocumentsDirectory);
            ExecuteScript();
            RunMigrations();
        }

        private static void ExecuteScript()
        {
            var scriptPath = Path.Combine(AppContext.BaseDirectory, "Database", "CreateDatabase.sql");
            // Falls back to the working directory when the file is not beside the executable; if
            // neither path exists, the second path is the one reported in the exception.
            if (!File.Exists(scriptPath))
            {
                scriptPath = Path.Combine(Directory.GetCurrentDirectory(), "Database", "CreateDatabase.sql");
            }

            if (!File.Exists(scriptPath))
            {
                throw new FileNotFoundException("Database script not found.", scriptPath);
            }

            var script = File.ReadAllText(scriptPath);
            // SplitStatements is lazy, so the script is only parsed as the loop below walks it,
            // after the connection is open.
            var statements = SplitStatements(script);

            using var connection = new SqliteConnection(AppConstants.ConnectionString);
            connection.Open();

            using (var enableFk = connection.CreateCommand())
            {
                // SQLite keeps this setting per connection and starts with it off, so each new
                // connection must send it again.
                enableFk.CommandText = "PRAGMA foreign_keys = ON;";
                enableFk.ExecuteNonQuery();
            }

            foreach (var statement in statements)
            {
                // INSERT statements are always skipped, so the script only shapes the schema and
                // never adds rows, even on a brand-new database.
                if (IsInsertStatement(statement))
                {
                    continue;
                }

                using var command = connection.CreateCommand();
                command.CommandText = statement;
                // The timeout is in seconds.
                command.CommandTimeout = 120;
                // Only SQLite error code 1 whose message contains "already exists" is swallowed,
                // so rerunning a plain CREATE TABLE or CREATE INDEX on an existing database
                // passes; any other failure propagates and stops the remaining statements.
                try
                {
                    command.ExecuteNonQuery();
                }
                catch (SqliteException ex) when (ex.SqliteErrorCode == 1 &&
                    ex.Message.IndexOf("already exists", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    /* existing table/index is ok */
                }
            }
        }

        /// <summary>
        /// TrimStart lets leading spaces or newlines through, and the match ignores case, so "
        /// insert into ..." is also skipped.
        /// </summary>
        private static bool IsInsertStatement(string statement) =>
            statement.TrimStart().StartsWith("INSERT", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Runs on a separate connection after the script; the column must be added before its
        /// index and before MigrateLegacyCaseClients, which reads and writes ClientID.
        /// </summary>
        private static void RunMigrations()
        {
            using var conn = new SqliteConnection(AppConstants.ConnectionString);
            conn.Open();

            using (var enableFk = conn.CreateCommand())
            {
                enableFk.CommandText = "PRAGMA foreign_keys = ON;";
                enableFk.ExecuteNonQuery();
            }

            // The column is nullable, so rows that already exist get NULL, which is exactly what
            // MigrateLegacyCaseClients looks for.
            EnsureColumn(conn, "tbl_cases", "ClientID", "INTEGER NULL");
            EnsureIndex(conn, "tbl_cases", "IX_tbl_cases_ClientID", "ClientID");
            MigrateLegacyCaseClients(conn);
            RemoveSeededSampleDataOnce(conn);
        }

        /// <summary>
        /// Removes the original development seed values once. After a marker is written,
        /// user-entered records with similar names/numbers are never touched on launch.
        /// </summary>
        private static readonly string SampleCleanupMarkerPath = Path.Combine(
            AppConstants.DatabaseDirectory,
            "samples_removed.flag");

        /// <summary>
        /// Each group below deletes rows whose key column matches one of the listed strings
        /// exactly; the marker is written only after every group has run.
        /// </summary>
        private static void RemoveSeededSampleDataOnce(SqliteConnection conn)
        {
            if (File.Exists(SampleCleanupMarkerPath))
            {
                return;
            }

            DeleteByValues(conn,
                "DELETE FROM tbl_cases WHERE CaseNumber = @v",
                "WP/1245/2026", "CRA/0892/2025", "CS/3320/2025", "WP/4471/2024",
                "SLP/0156/2024", "CRA/2210/2026", "CS/1190/2026", "WP/0087/2023");

            DeleteByValues(conn,
                "DELETE FROM tbl_clients WHERE Name = @v",
                "Arun Vikram Desai", "Northwind Textiles LLP", "Anil Joshi");

            DeleteByValues(conn,
                "DELETE FROM tbl_invoices WHERE InvoiceNo = @v",
                "INV-2026-001", "INV-2026-002", "INV-2026-003", "INV-2026-004");

            DeleteByValues(conn,
                "DELETE FROM tbl_judgments WHERE CaseNumber = @v",
                "WP/123/2024", "CR/456/2024", "SLP/789/2024", "CA/101/2024");

            // Only template drafts are removed; a non-template draft with the same title stays.
            DeleteByValues(conn,
                "DELETE FROM tbl_drafts WHERE Title = @v AND IsTemplate = 1",
                "Vakalatnama", "Legal Notice", "Affidavit", "Application for Adjournment");

            DeleteByValues(conn,
                "DELETE FROM tbl_notices WHERE ReferenceNo = @v",
                "TALROMEX/DN/2026/014", "TALROMEX/LN/2026/021", "UOI/REP/2026/007");

            DeleteByValues(conn,
                "DELETE FROM tbl_tasks WHERE Title = @v",
                "Draft Written Arguments", "File Affidavit", "Verify Documents",
                "Prepare for Hearing", "Submit Compliance Report", "Pay Court Fees");

            // Any failure to write the marker is swallowed, which leaves no file, so the whole
            // cleanup runs again on the next launch.
            try
            {
                // Only the file's existence is checked; the round-trip UTC timestamp inside is
                // never read.
                File.WriteAllText(SampleCleanupMarkerPath, DateTime.UtcNow.ToString("o"));
            }
            catch
            {
                /* best-effort marker */
            }
        }

        private static void DeleteByValues(SqliteConnection conn, string sql, params string[] values)
        {
            foreach (var value in values)
            {
                using var cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                cmd.Parameters.AddWithValue("@v", value);
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (SqliteException)
                {
                    /* table may not exist on older databases */
                }
            }
        }

        /// <summary>
        /// The table, index and column names are spliced into the SQL text unquoted, so callers
        /// pass plain identifiers from code.
        /// </summary>
        private static void EnsureIndex(SqliteConnection conn, string table, string indexName, string column)
        {
            if (IndexExists(conn, indexName))
            {
                return;
            }

            using var cmd = conn.CreateCommand();
            cmd.CommandText = $"CREATE INDEX IF NOT EXISTS {indexName} ON {table} ({column});";
            cmd.ExecuteNonQuery();
        }

        private static bool IndexExists(SqliteConnection conn, string indexName)
        {
            using var cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT 1 FROM sqlite_master WHERE type = 'index' AND name = @Name LIMIT 1";
            cmd.Parameters.AddWithValue("@Name", indexName);
            // ExecuteScalar gives null when the query returns no row, which means the index is
            // absent.
            return cmd.ExecuteScalar() != null;
        }

        /// <summary>
        /// SQLite has no ADD COLUMN IF NOT EXISTS, and adding a column twice fails, so the
        /// existence check has to come first.
        /// </summary>
        private static void EnsureColumn(SqliteConnection conn, string table, string column, string definition)
        {
            if (ColumnExists(conn, table, column))
            {
                return;
            }

            using var cmd = conn.CreateCommand();
            cmd.CommandText = $"ALTER TABLE {table} ADD COLUMN {column} {definition};";
            cmd.ExecuteNonQuery();
        }

        private static bool ColumnExists(SqliteConnection conn, string table, string column)
        {
            using var cmd = conn.CreateCommand();
            // table_info returns one row per column with the name at ordinal 1; for a table that
            // does not exist it returns no rows, so ColumnExists reports false.
            cmd.CommandText = $"PRAGMA table_info({table});";
            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                // Case is ignored because SQLite treats column names without regard to case.
                if (string.Equals(reader.GetString(1), column, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>One-time fix for rows saved before Client selection existed.</summary>
        private static void MigrateLegacyCaseClients(SqliteConnection conn)
        {
            // Cases already linked have a ClientID and are left out, so running this again only
            // touches rows still unlinked.
            using (var select = conn.CreateCommand())
            {
                // NULL names fail the <> '' test as well as blank ones. DISTINCT is over name,
                // mobile and email together and is case-sensitive, so one name can yield several
                // tuples.
                select.CommandText = @"SELECT DISTINCT TRIM(ClientName) AS ClientName,
                                      TRIM(ClientMobile) AS ClientMobile,
                                      TRIM(ClientEmail) AS ClientEmail
            FROM tbl_cases
            WHERE ClientID IS NULL AND TRIM(ClientName) <> ''";

                var groups = new System.Collections.Generic.List<(string Name, string Mobile, string Email)>();
                // All tuples are read into memory first, so the reader is closed before the
                // inserts and updates run on the same connection.
                using (var reader = select.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        groups.Add((
                            reader.GetString(0),
                            reader.IsDBNull(1) ? string.Empty : reader.GetString(1),
                            reader.IsDBNull(2) ? string.Empty : reader.GetString(2)));
                    }
                }

                // For tuples (A, 111, "") and (a, 222, ""), the first creates client A with mobile
                // 111 and links every case named A or a; the second finds A by name, and its
                // update matches no unlinked rows. Which tuple comes first is not fixed, since the
                // query has no ORDER BY.
                foreach (var (name, mobile, email) in groups)
                {
                    int? clientId = FindClientIdByName(conn, name);
                    if (clientId == null)
                    {
                        using var insert = conn.CreateCommand();
                        // The trailing SELECT returns the new row's id, which ExecuteScalar hands
                        // back.
                        insert.CommandText = @"INSERT INTO tbl_clients (Name, Mobile, Email)
                    VALUES (@Name, @Mobile, @Email);
                    SELECT last_insert_rowid();";
                        insert.Parameters.AddWithValue("@Name", name);
                        insert.Parameters.AddWithValue("@Mobile", mobile);
                        insert.Parameters.AddWithValue("@Email", email);
                        clientId = Convert.ToInt32(insert.ExecuteScalar());
                    }

                    using var update = conn.CreateCommand();
                    // The trimmed stored name is compared without regard to case, so a case saved
                    // as " a " is linked to client A.
                    update.CommandText = @"UPDATE tbl_cases
                SET ClientID = @ClientID
                WHERE ClientID IS NULL AND TRIM(ClientName) = @ClientName COLLATE NOCASE";
                    update.Parameters.AddWithValue("@ClientID", clientId.Value);
                    update.Parameters.AddWithValue("@ClientName", name);
                    update.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Returns the first matching client, ignoring case, when several share a name; null means
        /// no row or a NULL id.
        /// </summary>
        private static int? FindClientIdByName(SqliteConnection conn, string name)
        {
            using var cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT ClientID FROM tbl_clients WHERE Name = @Name COLLATE NOCASE LIMIT 1";
            cmd.Parameters.AddWithValue("@Name", name);
            var value = cmd.ExecuteScalar();
            return value == null || value is DBNull ? null : Convert.ToInt32(value);
        }

        /// <summary>
        /// Works line by line: blank lines and lines starting with "--" are dropped, and a
        /// statement ends at any line whose trimmed text ends with ';'. Two statements on one line
        /// stay in one command, for example "CREATE TABLE a(x); CREATE TABLE b(y);" yields "CREATE
        /// TABLE a(x); CREATE TABLE b(y)".
        /// </summary>
        private static System.Collections.Generic.IEnumerable<string> SplitStatements(string script)
        {
            var lines = script.Split('\n');
            var buffer = new System.Collections.Generic.List<string>();

            foreach (var rawLine in lines)
            {
                var line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith("--", StringComparison.Ordinal))
                {
                    continue;
                }

                buffer.Add(rawLine);

                if (!line.EndsWith(";"))
                {
                    continue;
                }

                // TrimEnd removes every trailing semicolon, so "DROP x;;" becomes "DROP x".
                var statement = string.Join(Environment.NewLine, buffer).Trim().TrimEnd(';').Trim();
                buffer.Clear();

                // A line holding only ";" leaves an empty statement, which is skipped.
                if (statement.Length > 0)
                {
                    yield return statement;
                }
            }

            // Text after the last semicolon is still returned as a final statement.
            if (buffer.Count > 0)
            {
                var tail = string.Join(Environment.NewLine, buffer).Trim().TrimEnd(';').Trim();
                if (tail.Length > 0)
                {
                    yield return tail;
                }
            }
        }
    }
}
