/*
 * Stores and loads notices in the SQLite table tbl_notices, opening a connection per call through
 * SqliteHelper. Insert and Update share Bind for the ten editable columns. GetAll turns each row
 * into a NoticeItem through Map, which reads columns in SelectColumns order. The database, not the
 * caller, stamps CreatedDate and ModifiedDate.
 */
using System;
using System.Collections.Generic;
using Talromex.Models;
using Talromex.Utilities;
using Microsoft.Data.Sqlite;

namespace Talromex.Repositories
{
    /// <summary>
    /// SQLite persistence for the Notice Management module (tbl_notices).
    /// </summary>
    public sealed class NoticeRepository : INoticeRepository
    {
        /// <summary>
        /// Column order fixes Map's ordinals, NoticeID at 0 through ModifiedDate at 12, so both
        /// must change together.
        /// </summary>
        private const string SelectColumns =
            "NoticeID, Subject, NoticeType, Direction, PartyName, LinkedCase, ReferenceNo, IssueDate, DeadlineDate, Status, Body, CreatedDate, ModifiedDate";

        public IReadOnlyList<NoticeItem> GetAll()
        {
            // Newest-created notices come first; datetime('now') stores whole seconds, so notices
            // made in the same second are ordered by the higher NoticeID.
            const string sql = @"SELECT " + SelectColumns + @"
            FROM tbl_notices
            ORDER BY CreatedDate DESC, NoticeID DESC";

            var list = new List<NoticeItem>();
            using (var conn = SqliteHelper.OpenConnection())
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                        list.Add(Map(reader));
                }
            }
            return list;
        }

        public int Insert(NoticeItem item)
        {
            // NoticeID is left to the database and both timestamps come from datetime('now') in
            // UTC; the returned int is what ExecuteInsertAndGetId reports for this insert.
            const string sql = @"INSERT INTO tbl_notices
                (Subject, NoticeType, Direction, PartyName, LinkedCase, ReferenceNo, IssueDate, DeadlineDate, Status, Body, CreatedDate, ModifiedDate)
            VALUES
                (@Subject, @NoticeType, @Direction, @PartyName, @LinkedCase, @ReferenceNo, @IssueDate, @DeadlineDate, @Status, @Body, datetime('now'), datetime('now'))";

            using (var conn = SqliteHelper.OpenConnection())
                return SqliteHelper.ExecuteInsertAndGetId(conn, sql, cmd => Bind(cmd, item));
        }

        public void Update(NoticeItem item)
        {
            // Overwrites every editable column and refreshes ModifiedDate while leaving
            // CreatedDate; a NoticeId without a row updates nothing and no error is raised.
            const string sql = @"UPDATE tbl_notices SET
                Subject = @Subject, NoticeType = @NoticeType, Direction = @Direction,
                PartyName = @PartyName, LinkedCase = @LinkedCase, ReferenceNo = @ReferenceNo,
                IssueDate = @IssueDate, DeadlineDate = @DeadlineDate, Status = @Status,
                Body = @Body, ModifiedDate = datetime('now')
            WHERE NoticeID = @NoticeID";

            using (var conn = SqliteHelper.OpenConnection())
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                Bind(cmd, item);
                // Only the WHERE clause needs @NoticeID, so it is added here after the shared
                // Bind.
                cmd.Parameters.AddWithValue("@NoticeID", item.NoticeId);
                cmd.ExecuteNonQuery();
            }
        }

        public void Delete(int noticeId)
        {
            // Deleting an id that is not present affects no rows and is not reported to the
            // caller.
            const string sql = "DELETE FROM tbl_notices WHERE NoticeID = @NoticeID";
            using (var conn = SqliteHelper.OpenConnection())
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.Parameters.AddWithValue("@NoticeID", noticeId);
                cmd.ExecuteNonQuery();
            }
        }

        private static void Bind(SqliteCommand cmd, NoticeItem item)
        {
            cmd.Parameters.AddWithValue("@Subject", item.Subject);
            cmd.Parameters.AddWithValue("@NoticeType", item.NoticeType);
            cmd.Parameters.AddWithValue("@Direction", item.Direction);
            cmd.Parameters.AddWithValue("@PartyName", item.PartyName);
            cmd.Parameters.AddWithValue("@LinkedCase", item.LinkedCase);
            cmd.Parameters.AddWithValue("@ReferenceNo", item.ReferenceNo);
            // ToIsoDate's null result becomes DBNull, so an unset issue or deadline date is stored
            // as SQL NULL.
            cmd.Parameters.AddWithValue("@IssueDate", (object)SqliteHelper.ToIsoDate(item.IssueDate) ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@DeadlineDate", (object)SqliteHelper.ToIsoDate(item.DeadlineDate) ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@Status", item.Status);
            cmd.Parameters.AddWithValue("@Body", item.Body);
        }

        /// <summary>
        /// Text columns are read with GetString directly; IssueDate and DeadlineDate stay null when
        /// absent, while a missing CreatedDate or ModifiedDate becomes DateTime.MinValue.
        /// </summary>
        private static NoticeItem Map(SqliteDataReader reader)
        {
            return new NoticeItem
            {
                NoticeId = reader.GetInt32(0),
                Subject = reader.GetString(1),
                NoticeType = reader.GetString(2),
                Direction = reader.GetString(3),
                PartyName = reader.GetString(4),
                LinkedCase = reader.GetString(5),
                ReferenceNo = reader.GetString(6),
                IssueDate = SqliteHelper.ReadDate(reader, 7),
                DeadlineDate = SqliteHelper.ReadDate(reader, 8),
                Status = reader.GetString(9),
                Body = reader.GetString(10),
                CreatedDate = SqliteHelper.ReadDate(reader, 11) ?? DateTime.MinValue,
                ModifiedDate = SqliteHelper.ReadDate(reader, 12) ?? DateTime.MinValue
            };
        }
    }
}
