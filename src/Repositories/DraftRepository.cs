/*
 * Stores drafts and templates in tbl_drafts and converts rows to DraftItem and back. Each method
 * opens and disposes its own connection. Bind supplies the editable fields to both INSERT and
 * UPDATE, while SQLite itself stamps CreatedDate and ModifiedDate through datetime('now').
 */
using System;
using System.Collections.Generic;
using Talromex.Models;
using Talromex.Utilities;
using Microsoft.Data.Sqlite;

namespace Talromex.Repositories
{
    public sealed class DraftRepository : IDraftRepository
    {
        private const string SelectColumns =
            "DraftID, Title, Category, IsTemplate, LinkedCase, Body, CreatedDate, ModifiedDate";

        /// <summary>
        /// IsTemplate DESC puts templates (1) before ordinary drafts (0). Each group is then sorted
        /// by title while ignoring ASCII case.
        /// </summary>
        public IReadOnlyList<DraftItem> GetAll()
        {
            const string sql = @"SELECT DraftID, Title, Category, IsTemplate, LinkedCase, Body, CreatedDate, ModifiedDate
            FROM tbl_drafts
            ORDER BY IsTemplate DESC, Title COLLATE NOCASE ASC";

            var list = new List<DraftItem>();
            using (var conn = SqliteHelper.OpenConnection())
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read()) list.Add(Map(reader));
                }
            }
            return list;
        }

        /// <summary>
        /// Both timestamps come from SQLite's datetime('now'), which gives UTC text, so a new draft
        /// starts with equal created and modified dates. The method returns the result of
        /// ExecuteInsertAndGetId.
        /// </summary>
        public int Insert(DraftItem item)
        {
            const string sql = @"INSERT INTO tbl_drafts
                (Title, Category, IsTemplate, LinkedCase, Body, CreatedDate, ModifiedDate)
            VALUES
                (@Title, @Category, @IsTemplate, @LinkedCase, @Body, datetime('now'), datetime('now'))";

            using (var conn = SqliteHelper.OpenConnection())
            {
                return SqliteHelper.ExecuteInsertAndGetId(conn, sql, cmd => Bind(cmd, item));
            }
        }

        /// <summary>
        /// Refreshes ModifiedDate and leaves CreatedDate untouched. An unknown DraftId updates no
        /// row and raises no error.
        /// </summary>
        public void Update(DraftItem item)
        {
            const string sql = @"UPDATE tbl_drafts SET
                Title = @Title, Category = @Category, IsTemplate = @IsTemplate,
                LinkedCase = @LinkedCase, Body = @Body, ModifiedDate = datetime('now')
            WHERE DraftID = @DraftID";

            using (var conn = SqliteHelper.OpenConnection())
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                Bind(cmd, item);
                cmd.Parameters.AddWithValue("@DraftID", item.DraftId);
                cmd.ExecuteNonQuery();
            }
        }

        public void Delete(int draftId)
        {
            using (var conn = SqliteHelper.OpenConnection())
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "DELETE FROM tbl_drafts WHERE DraftID = @DraftID";
                cmd.Parameters.AddWithValue("@DraftID", draftId);
                cmd.ExecuteNonQuery();
            }
        }

        private static void Bind(SqliteCommand cmd, DraftItem item)
        {
            cmd.Parameters.AddWithValue("@Title", item.Title);
            cmd.Parameters.AddWithValue("@Category", item.Category);
            // The flag is stored as the integer 1 or 0, and Map reads it back through ReadBool.
            cmd.Parameters.AddWithValue("@IsTemplate", item.IsTemplate ? 1 : 0);
            cmd.Parameters.AddWithValue("@LinkedCase", item.LinkedCase);
            cmd.Parameters.AddWithValue("@Body", item.Body);
        }

        /// <summary>
        /// Column indexes follow the SELECT list in GetAll. Dates for which ReadDate returns null
        /// become DateTime.MinValue.
        /// </summary>
        private static DraftItem Map(SqliteDataReader reader)
        {
            return new DraftItem
            {
                DraftId = reader.GetInt32(0),
                Title = reader.GetString(1),
                Category = reader.GetString(2),
                IsTemplate = SqliteHelper.ReadBool(reader, 3),
                LinkedCase = reader.GetString(4),
                Body = reader.GetString(5),
                CreatedDate = SqliteHelper.ReadDate(reader, 6) ?? DateTime.MinValue,
                ModifiedDate = SqliteHelper.ReadDate(reader, 7) ?? DateTime.MinValue
            };
        }
    }
}
