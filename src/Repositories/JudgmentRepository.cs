/*
 * Reads judgments from the SQLite table tbl_judgments. GetStats counts all rows and the rows for
 * two court names in one aggregate query. GetRecent and Search select the same eight columns and
 * hand their SQL to Query, which binds parameters, opens a connection and maps each row into a
 * Judgment. Search falls back to GetRecent when given no usable term.
 */
using System;
using System.Collections.Generic;
using Talromex.Models;
using Talromex.Utilities;
using Microsoft.Data.Sqlite;

namespace Talromex.Repositories
{
    /// <summary>
    /// Read access to the local tbl_judgments table.
    /// </summary>
    public sealed class JudgmentRepository : IJudgmentRepository
    {
        public DashboardStats GetStats()
        {
            // CASE turns each matching CourtType into 1 so SUM counts it; the comparison is an
            // exact string match, so other spellings are counted only in Total.
            const string sql = @"SELECT COUNT(*) AS Total,
                SUM(CASE WHEN CourtType = 'Bombay High Court' THEN 1 ELSE 0 END) AS Bhc,
                SUM(CASE WHEN CourtType = 'Supreme Court' THEN 1 ELSE 0 END) AS Sc
            FROM tbl_judgments";

            using (var conn = SqliteHelper.OpenConnection())
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                using (var reader = cmd.ExecuteReader())
                {
                    // An aggregate without GROUP BY returns one row even for an empty table, but
                    // there SUM yields NULL while COUNT yields 0, hence the IsDBNull checks that
                    // turn NULL into 0.
                    if (!reader.Read()) return new DashboardStats();
                    return new DashboardStats
                    {
                        TotalJudgments = reader.GetInt32(0),
                        BombayHighCourtCount = reader.IsDBNull(1) ? 0 : reader.GetInt32(1),
                        SupremeCourtCount = reader.IsDBNull(2) ? 0 : reader.GetInt32(2)
                    };
                }
            }
        }

        public IReadOnlyList<Judgment> GetRecent(int count = 10)
        {
            const string sql = @"SELECT JudgmentID, CourtType, CaseNumber, CaseTitle, JudgmentDate, Judges, Summary, Citation
            FROM tbl_judgments
            ORDER BY JudgmentDate DESC, JudgmentID DESC
            LIMIT @Count";

            // In SQLite a negative LIMIT means no limit, so a negative count returns every row.
            return Query(sql, cmd => cmd.Parameters.AddWithValue("@Count", count));
        }

        public IReadOnlyList<Judgment> Search(string term, int maxResults = 50)
        {
            // Blank or whitespace terms return the most recent maxResults judgments instead of
            // matching everything.
            if (string.IsNullOrWhiteSpace(term))
                return GetRecent(maxResults);

            const string sql = @"SELECT JudgmentID, CourtType, CaseNumber, CaseTitle, JudgmentDate, Judges, Summary, Citation
            FROM tbl_judgments
            WHERE CaseTitle LIKE @Term OR CaseNumber LIKE @Term OR Citation LIKE @Term
               OR Summary LIKE @Term OR CourtType LIKE @Term
            ORDER BY JudgmentDate DESC
            LIMIT @Count";

            return Query(sql, cmd =>
            {
                cmd.Parameters.AddWithValue("@Count", maxResults);
                // One trimmed term wrapped in % serves all five LIKE tests, so it matches anywhere
                // in the text; a % or _ inside the term also acts as a wildcard, and SQLite's LIKE
                // ignores ASCII case.
                cmd.Parameters.AddWithValue("@Term", "%" + term.Trim() + "%");
            });
        }

        /// <summary>
        /// configure runs after CommandText is set so it can add parameters; ordinals 0 to 7 follow
        /// the column order both callers select, with CourtType and CaseTitle read by GetString and
        /// the rest through SqliteHelper readers.
        /// </summary>
        private static List<Judgment> Query(string sql, Action<SqliteCommand> configure = null)
        {
            var list = new List<Judgment>();
            using (var conn = SqliteHelper.OpenConnection())
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                configure?.Invoke(cmd);

                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        list.Add(new Judgment
                        {
                            JudgmentId = reader.GetInt32(0),
                            CourtType = reader.GetString(1),
                            CaseNumber = SqliteHelper.ReadString(reader, 2),
                            CaseTitle = reader.GetString(3),
                            JudgmentDate = SqliteHelper.ReadDate(reader, 4),
                            Judges = SqliteHelper.ReadString(reader, 5),
                            Summary = SqliteHelper.ReadString(reader, 6),
                            Citation = SqliteHelper.ReadString(reader, 7)
                        });
                    }
                }
            }
            return list;
        }
    }
}
