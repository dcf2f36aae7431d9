/*
 * Stores and loads invoices in the SQLite table tbl_invoices, opening a fresh connection through
 * SqliteHelper for each call and disposing it before returning. Insert and Update share Bind,
 * which fills the same named parameters for both. GetAll turns each row into an InvoiceItem
 * through Map, reading columns by their position in SelectColumns. Money crosses the database as
 * double in both directions, and dates go through SqliteHelper's conversion and reader.
 * NextInvoiceNo reads the existing numbers for the current year to build the next one, but writes
 * nothing itself.
 */
using System;
using System.Collections.Generic;
using Talromex.Models;
using Talromex.Utilities;
using Microsoft.Data.Sqlite;

namespace Talromex.Repositories
{
    /// <summary>
    /// SQLite persistence for the Invoice Management module (tbl_invoices).
    /// </summary>
    public sealed class InvoiceRepository : IInvoiceRepository
    {
        /// <summary>
        /// Column order here fixes the ordinals Map reads, InvoiceID at 0 through ModifiedDate at
        /// 12, so adding or moving a column means updating Map to match.
        /// </summary>
        private const string SelectColumns =
            "InvoiceID, InvoiceNo, ClientName, LinkedCase, Description, InvoiceDate, DueDate, Amount, PaidAmount, Status, Notes, CreatedDate, ModifiedDate";

        public IReadOnlyList<InvoiceItem> GetAll()
        {
            // (InvoiceDate IS NULL) is 0 for dated rows and 1 for undated ones, so dated invoices
            // come first with the newest date first and the higher InvoiceID winning ties; undated
            // invoices follow, by descending ID.
            const string sql = @"SELECT " + SelectColumns + @"
            FROM tbl_invoices
            ORDER BY (InvoiceDate IS NULL), InvoiceDate DESC, InvoiceID DESC";

            var list = new List<InvoiceItem>();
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

        public int Insert(InvoiceItem item)
        {
            // CreatedDate and ModifiedDate come from SQLite's datetime('now'), which gives UTC
            // text, not from the item; InvoiceID is left to the database, and the int returned is
            // whatever ExecuteInsertAndGetId reports for this insert.
            const string sql = @"INSERT INTO tbl_invoices
                (InvoiceNo, ClientName, LinkedCase, Description, InvoiceDate, DueDate, Amount, PaidAmount, Status, Notes, CreatedDate, ModifiedDate)
            VALUES
                (@InvoiceNo, @ClientName, @LinkedCase, @Description, @InvoiceDate, @DueDate, @Amount, @PaidAmount, @Status, @Notes, datetime('now'), datetime('now'))";

            using (var conn = SqliteHelper.OpenConnection())
                return SqliteHelper.ExecuteInsertAndGetId(conn, sql, cmd => Bind(cmd, item));
        }

        public void Update(InvoiceItem item)
        {
            // Every editable column is overwritten from the item, CreatedDate is kept and
            // ModifiedDate is reset; an InvoiceId with no matching row changes nothing and raises
            // no error, since the affected-row count is ignored.
            const string sql = @"UPDATE tbl_invoices SET
                InvoiceNo = @InvoiceNo, ClientName = @ClientName, LinkedCase = @LinkedCase,
                Description = @Description, InvoiceDate = @InvoiceDate, DueDate = @DueDate,
                Amount = @Amount, PaidAmount = @PaidAmount, Status = @Status, Notes = @Notes,
                ModifiedDate = datetime('now')
            WHERE InvoiceID = @InvoiceID";

            using (var conn = SqliteHelper.OpenConnection())
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                Bind(cmd, item);
                // @InvoiceID is added after Bind because only this WHERE clause uses it, and
                // Insert shares Bind.
                cmd.Parameters.AddWithValue("@InvoiceID", item.InvoiceId);
                cmd.ExecuteNonQuery();
            }
        }

        public void Delete(int invoiceId)
        {
            const string sql = "DELETE FROM tbl_invoices WHERE InvoiceID = @InvoiceID";
            using (var conn = SqliteHelper.OpenConnection())
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.Parameters.AddWithValue("@InvoiceID", invoiceId);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Generates the next invoice number in the form INV-YYYY-001, scoped to the
        /// current calendar year and incrementing from any existing invoices that year.
        /// </summary>
        public string NextInvoiceNo()
        {
            // The year comes from the local clock, so numbering restarts at 001 when the local
            // year changes: the first call in a new year finds no rows with that year's prefix.
            int year = DateTime.Today.Year;
            string prefix = "INV-" + year + "-";

            // InvoiceNo compares as text, so the longer number ranks first: "INV-2025-1000" comes
            // before "INV-2025-999".
            const string sql = @"SELECT InvoiceNo FROM tbl_invoices WHERE InvoiceNo LIKE @Prefix ORDER BY LENGTH(InvoiceNo) DESC, InvoiceNo DESC LIMIT 1";

            using (var conn = SqliteHelper.OpenConnection())
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.Parameters.AddWithValue("@Prefix", prefix + "%");
                string last = cmd.ExecuteScalar() as string;

                int next = 1;
                if (!string.IsNullOrEmpty(last))
                {
                    // The text after the prefix is parsed as the counter: INV-2025-007 gives 007,
                    // parsed as 7, so next becomes 8; a suffix that is not a whole number leaves
                    // next at 1.
                    string suffix = last.Substring(prefix.Length);
                    if (int.TryParse(suffix, out int parsed))
                        next = parsed + 1;
                }

                // The format pads to at least three digits, so 8 becomes 008 while 1000 stays
                // 1000, which is why the query sorts by length first.
                return prefix + next.ToString("000");
            }
        }

        /// <summary>
        /// ToIsoDate's null result becomes DBNull, so an unset date is stored as SQL NULL; decimal
        /// amounts are sent as double, so they are stored as REAL and keep only double precision.
        /// </summary>
        private static void Bind(SqliteCommand cmd, InvoiceItem item)
        {
            cmd.Parameters.AddWithValue("@InvoiceNo", item.InvoiceNo);
            cmd.Parameters.AddWithValue("@ClientName", item.ClientName);
            cmd.Parameters.AddWithValue("@LinkedCase", item.LinkedCase);
            cmd.Parameters.AddWithValue("@Description", item.Description);
            cmd.Parameters.AddWithValue("@InvoiceDate", (object)SqliteHelper.ToIsoDate(item.InvoiceDate) ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@DueDate", (object)SqliteHelper.ToIsoDate(item.DueDate) ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@Amount", (double)item.Amount);
            cmd.Parameters.AddWithValue("@PaidAmount", (double)item.PaidAmount);
            cmd.Parameters.AddWithValue("@Status", item.Status);
            cmd.Parameters.AddWithValue("@Notes", item.Notes);
        }

        /// <summary>
        /// Reads by ordinal in SelectColumns order, with text columns read by GetString directly;
        /// missing invoice or due dates stay null, while a missing CreatedDate or ModifiedDate
        /// becomes DateTime.MinValue.
        /// </summary>
        private static InvoiceItem Map(SqliteDataReader reader)
        {
            return new InvoiceItem
            {
                InvoiceId = reader.GetInt32(0),
                InvoiceNo = reader.GetString(1),
                ClientName = reader.GetString(2),
                LinkedCase = reader.GetString(3),
                Description = reader.GetString(4),
                InvoiceDate = SqliteHelper.ReadDate(reader, 5),
                DueDate = SqliteHelper.ReadDate(reader, 6),
                Amount = ReadDecimal(reader, 7),
                PaidAmount = ReadDecimal(reader, 8),
                Status = reader.GetString(9),
                Notes = reader.GetString(10),
                CreatedDate = SqliteHelper.ReadDate(reader, 11) ?? DateTime.MinValue,
                ModifiedDate = SqliteHelper.ReadDate(reader, 12) ?? DateTime.MinValue
            };
        }

        private static decimal ReadDecimal(SqliteDataReader reader, int ordinal)
        {
            // NULL reads as 0m; other values come back as double and are converted, so a stored
            // 1234.5 gives 1234.5m.
            return reader.IsDBNull(ordinal) ? 0m : Convert.ToDecimal(reader.GetDouble(ordinal));
        }
    }
}
