/*
 * Reads and writes client records in SQLite, along with the document and fee rows attached to each
 * client, and maps rows to ClientItem, ClientDocumentItem and ClientFeeItem. Each public method
 * opens its own connection through SqliteHelper, runs one parameterized statement and disposes the
 * connection before returning, so no connection or transaction is shared between calls. Inserts go
 * through SqliteHelper.ExecuteInsertAndGetId with a callback that adds the parameters. The Bind
 * and Map helpers keep parameter names and column positions in step with the SQL text.
 */
using System;
using System.Collections.Generic;
using Talromex.Models;
using Talromex.Utilities;
using Microsoft.Data.Sqlite;

namespace Talromex.Repositories
{
    public sealed class ClientRepository : IClientRepository
    {
        /// <summary>
        /// Returns every client sorted by name while ignoring ASCII case, so "alpha" and "Alpha"
        /// sort together. An empty table gives an empty list, not null.
        /// </summary>
        public IReadOnlyList<ClientItem> GetAll()
        {
            var list = new List<ClientItem>();
            using (var conn = SqliteHelper.OpenConnection())
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = @"SELECT ClientID, Name, Mobile, Email, Address, City, State, PinCode, PAN, GSTIN, Notes, CreatedDate
            FROM tbl_clients ORDER BY Name COLLATE NOCASE";
                using (var rd = cmd.ExecuteReader())
                {
                    while (rd.Read()) list.Add(MapClient(rd));
                }
            }
            return list;
        }

        /// <summary>
        /// Returns null rather than throwing when no row has this ClientID, and reads only the
        /// first matching row.
        /// </summary>
        public ClientItem GetById(int clientId)
        {
            using (var conn = SqliteHelper.OpenConnection())
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = @"SELECT ClientID, Name, Mobile, Email, Address, City, State, PinCode, PAN, GSTIN, Notes, CreatedDate
            FROM tbl_clients WHERE ClientID = @ClientID";
                cmd.Parameters.AddWithValue("@ClientID", clientId);
                using (var rd = cmd.ExecuteReader())
                {
                    return rd.Read() ? MapClient(rd) : null;
                }
            }
        }

        /// <summary>
        /// CreatedDate is not in the column list, so its stored value is left to the table
        /// definition. BindClient is the callback, so insert and update share the same ten
        /// parameters.
        /// </summary>
        public int Insert(ClientItem item)
        {
            using (var conn = SqliteHelper.OpenConnection())
            {
                const string sql = @"INSERT INTO tbl_clients
            (Name, Mobile, Email, Address, City, State, PinCode, PAN, GSTIN, Notes)
            VALUES (@Name, @Mobile, @Email, @Address, @City, @State, @PinCode, @PAN, @GSTIN, @Notes)";
                return SqliteHelper.ExecuteInsertAndGetId(conn, sql, cmd => BindClient(cmd, item));
            }
        }

        /// <summary>
        /// Overwrites all ten editable columns from item, so callers must pass a fully loaded
        /// ClientItem, because fields left empty replace what is stored. The row count from
        /// ExecuteNonQuery is discarded, so an unknown ClientId changes nothing and raises no
        /// error.
        /// </summary>
        public void Update(ClientItem item)
        {
            using (var conn = SqliteHelper.OpenConnection())
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = @"UPDATE tbl_clients SET
            Name = @Name, Mobile = @Mobile, Email = @Email, Address = @Address,
            City = @City, State = @State, PinCode = @PinCode, PAN = @PAN, GSTIN = @GSTIN, Notes = @Notes
            WHERE ClientID = @ClientID";
                // BindClient adds the shared parameters first. @ClientID is added on its own
                // because only the WHERE clause of the UPDATE needs it.
                BindClient(cmd, item);
                cmd.Parameters.AddWithValue("@ClientID", item.ClientId);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Deletes only the tbl_clients row. No statement here touches tbl_client_documents or
        /// tbl_client_fees.
        /// </summary>
        public void Delete(int clientId)
        {
            using (var conn = SqliteHelper.OpenConnection())
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "DELETE FROM tbl_clients WHERE ClientID = @ClientID";
                cmd.Parameters.AddWithValue("@ClientID", clientId);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Checks for a duplicate name while ignoring ASCII case. When excludeClientId is given,
        /// that client's own row is skipped. For example, editing client 5 and keeping its name
        /// "Acme" returns false, while a different client named "ACME" makes it return true.
        /// </summary>
        public bool ExistsByName(string name, int? excludeClientId = null)
        {
            var sql = excludeClientId == null
                ? "SELECT 1 FROM tbl_clients WHERE Name = @Name COLLATE NOCASE LIMIT 1"
                : "SELECT 1 FROM tbl_clients WHERE Name = @Name COLLATE NOCASE AND ClientID <> @ClientID LIMIT 1";
            using (var conn = SqliteHelper.OpenConnection())
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.Parameters.AddWithValue("@Name", name);
                // @ClientID is bound only for the second query text, because that is the only one
                // that refers to it.
                if (excludeClientId != null) cmd.Parameters.AddWithValue("@ClientID", excludeClientId.Value);
                // SELECT 1 with LIMIT 1 yields a single value when a match exists. With no row,
                // ExecuteScalar returns null and the method returns false.
                var result = cmd.ExecuteScalar();
                return result != null;
            }
        }

        /// <summary>
        /// Lists one client's documents with the most recent UploadedDate first. A client with no
        /// documents gives an empty list.
        /// </summary>
        public IReadOnlyList<ClientDocumentItem> GetDocuments(int clientId)
        {
            var list = new List<ClientDocumentItem>();
            using (var conn = SqliteHelper.OpenConnection())
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = @"SELECT DocumentID, ClientID, FileName, StoredPath, DocumentType, Description, UploadedDate
            FROM tbl_client_documents WHERE ClientID = @ClientID ORDER BY UploadedDate DESC";
                cmd.Parameters.AddWithValue("@ClientID", clientId);
                using (var rd = cmd.ExecuteReader())
                {
                    while (rd.Read()) list.Add(MapDocument(rd));
                }
            }
            return list;
        }

        /// <summary>
        /// The LEFT JOIN keeps documents whose ClientID matches no client row, and for those rows
        /// c.Name is null.
        /// </summary>
        public IReadOnlyList<ClientDocumentItem> GetAllDocuments()
        {
            var list = new List<ClientDocumentItem>();
            using (var conn = SqliteHelper.OpenConnection())
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = @"SELECT d.DocumentID, d.ClientID, d.FileName, d.StoredPath, d.DocumentType,
                d.Description, d.UploadedDate, c.Name
            FROM tbl_client_documents d
            LEFT JOIN tbl_clients c ON c.ClientID = d.ClientID
            ORDER BY d.UploadedDate DESC";
                using (var rd = cmd.ExecuteReader())
                {
                    while (rd.Read())
                    {
                        // MapDocument reads only columns 0 to 6, so the joined name at index 7 is
                        // read here. A missing client yields an empty ClientName rather than null.
                        var item = MapDocument(rd);
                        item.ClientName = rd.IsDBNull(7) ? string.Empty : rd.GetString(7);
                        list.Add(item);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// UploadedDate is not supplied, so its stored value comes from the table definition. The
        /// method returns whatever ExecuteInsertAndGetId yields for the new row.
        /// </summary>
        public int InsertDocument(ClientDocumentItem item)
        {
            using (var conn = SqliteHelper.OpenConnection())
            {
                const string sql = @"INSERT INTO tbl_client_documents
            (ClientID, FileName, StoredPath, DocumentType, Description)
            VALUES (@ClientID, @FileName, @StoredPath, @DocumentType, @Description)";
                return SqliteHelper.ExecuteInsertAndGetId(conn, sql, cmd =>
                {
                    cmd.Parameters.AddWithValue("@ClientID", item.ClientId);
                    cmd.Parameters.AddWithValue("@FileName", item.FileName);
                    cmd.Parameters.AddWithValue("@StoredPath", item.StoredPath);
                    cmd.Parameters.AddWithValue("@DocumentType", item.DocumentType);
                    cmd.Parameters.AddWithValue("@Description", item.Description);
                });
            }
        }

        /// <summary>
        /// Removes only the database row. StoredPath is not read here, so nothing outside
        /// tbl_client_documents is affected.
        /// </summary>
        public void DeleteDocument(int documentId)
        {
            using (var conn = SqliteHelper.OpenConnection())
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "DELETE FROM tbl_client_documents WHERE DocumentID = @DocumentID";
                cmd.Parameters.AddWithValue("@DocumentID", documentId);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns null when the id matches no document.
        /// </summary>
        public ClientDocumentItem GetDocumentById(int documentId)
        {
            using (var conn = SqliteHelper.OpenConnection())
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = @"SELECT DocumentID, ClientID, FileName, StoredPath, DocumentType, Description, UploadedDate
            FROM tbl_client_documents WHERE DocumentID = @DocumentID";
                cmd.Parameters.AddWithValue("@DocumentID", documentId);
                using (var rd = cmd.ExecuteReader())
                {
                    return rd.Read() ? MapDocument(rd) : null;
                }
            }
        }

        /// <summary>
        /// Lists one client's fees with the newest CreatedDate first.
        /// </summary>
        public IReadOnlyList<ClientFeeItem> GetFees(int clientId)
        {
            var list = new List<ClientFeeItem>();
            using (var conn = SqliteHelper.OpenConnection())
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = @"SELECT FeeID, ClientID, CaseID, FeeType, Description, Amount, PaidAmount, DueDate, Status, CreatedDate
            FROM tbl_client_fees WHERE ClientID = @ClientID ORDER BY CreatedDate DESC";
                cmd.Parameters.AddWithValue("@ClientID", clientId);
                using (var rd = cmd.ExecuteReader())
                {
                    while (rd.Read()) list.Add(MapFee(rd));
                }
            }
            return list;
        }

        public int InsertFee(ClientFeeItem item)
        {
            using (var conn = SqliteHelper.OpenConnection())
            {
                const string sql = @"INSERT INTO tbl_client_fees
            (ClientID, CaseID, FeeType, Description, Amount, PaidAmount, DueDate, Status)
            VALUES (@ClientID, @CaseID, @FeeType, @Description, @Amount, @PaidAmount, @DueDate, @Status)";
                return SqliteHelper.ExecuteInsertAndGetId(conn, sql, cmd => BindFee(cmd, item));
            }
        }

        public void UpdateFee(ClientFeeItem item)
        {
            using (var conn = SqliteHelper.OpenConnection())
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = @"UPDATE tbl_client_fees SET
            CaseID = @CaseID, FeeType = @FeeType, Description = @Description,
            Amount = @Amount, PaidAmount = @PaidAmount, DueDate = @DueDate, Status = @Status
            WHERE FeeID = @FeeID";
                BindFee(cmd, item);
                cmd.Parameters.AddWithValue("@FeeID", item.FeeId);
                cmd.ExecuteNonQuery();
            }
        }

        public void DeleteFee(int feeId)
        {
            using (var conn = SqliteHelper.OpenConnection())
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "DELETE FROM tbl_client_fees WHERE FeeID = @FeeID";
                cmd.Parameters.AddWithValue("@FeeID", feeId);
                cmd.ExecuteNonQuery();
            }
        }

        public ClientFeeItem GetFeeById(int feeId)
        {
            using (var conn = SqliteHelper.OpenConnection())
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = @"SELECT FeeID, ClientID, CaseID, FeeType, Description, Amount, PaidAmount, DueDate, Status, CreatedDate
            FROM tbl_client_fees WHERE FeeID = @FeeID";
                cmd.Parameters.AddWithValue("@FeeID", feeId);
                using (var rd = cmd.ExecuteReader())
                {
                    return rd.Read() ? MapFee(rd) : null;
                }
            }
        }

        /// <summary>
        /// Adds the ten parameters shared by the client INSERT and UPDATE. The names must match the
        /// placeholders in both statements.
        /// </summary>
        private static void BindClient(SqliteCommand cmd, ClientItem item)
        {
            cmd.Parameters.AddWithValue("@Name", item.Name);
            cmd.Parameters.AddWithValue("@Mobile", item.Mobile);
            cmd.Parameters.AddWithValue("@Email", item.Email);
            cmd.Parameters.AddWithValue("@Address", item.Address);
            cmd.Parameters.AddWithValue("@City", item.City);
            cmd.Parameters.AddWithValue("@State", item.State);
            cmd.Parameters.AddWithValue("@PinCode", item.PinCode);
            cmd.Parameters.AddWithValue("@PAN", item.Pan);
            cmd.Parameters.AddWithValue("@GSTIN", item.Gstin);
            cmd.Parameters.AddWithValue("@Notes", item.Notes);
        }

        private static void BindFee(SqliteCommand cmd, ClientFeeItem item)
        {
            cmd.Parameters.AddWithValue("@ClientID", item.ClientId);
            // A fee without a case stores SQL NULL. The object cast lets ?? combine the nullable
            // int with DBNull.
            cmd.Parameters.AddWithValue("@CaseID", (object)item.CaseId ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@FeeType", item.FeeType);
            cmd.Parameters.AddWithValue("@Description", item.Description);
            // Amounts are written as double and MapFee converts them back to decimal. For example,
            // 1500.50m is stored as 1500.5 and read back as 1500.5m.
            cmd.Parameters.AddWithValue("@Amount", (double)item.Amount);
            cmd.Parameters.AddWithValue("@PaidAmount", (double)item.PaidAmount);
            // When ToIsoDate returns null, the column receives SQL NULL instead.
            cmd.Parameters.AddWithValue("@DueDate", SqliteHelper.ToIsoDate(item.DueDate) ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@Status", item.Status);
        }

        /// <summary>
        /// Column indexes follow the SELECT order used by GetAll and GetById. A CreatedDate for
        /// which ReadDate returns null becomes DateTime.MinValue.
        /// </summary>
        private static ClientItem MapClient(SqliteDataReader reader)
        {
            return new ClientItem
            {
                ClientId = reader.GetInt32(0),
                Name = reader.GetString(1),
                Mobile = reader.GetString(2),
                Email = reader.GetString(3),
                Address = reader.GetString(4),
                City = reader.GetString(5),
                State = reader.GetString(6),
                PinCode = reader.GetString(7),
                Pan = reader.GetString(8),
                Gstin = reader.GetString(9),
                Notes = reader.GetString(10),
                CreatedDate = SqliteHelper.ReadDate(reader, 11) ?? DateTime.MinValue
            };
        }

        /// <summary>
        /// Indexes match the seven leading columns of all three document queries. This lets
        /// GetAllDocuments read the client name that follows them.
        /// </summary>
        private static ClientDocumentItem MapDocument(SqliteDataReader reader)
        {
            return new ClientDocumentItem
            {
                DocumentId = reader.GetInt32(0),
                ClientId = reader.GetInt32(1),
                FileName = reader.GetString(2),
                StoredPath = reader.GetString(3),
                DocumentType = reader.GetString(4),
                Description = reader.GetString(5),
                UploadedDate = SqliteHelper.ReadDate(reader, 6) ?? DateTime.MinValue
            };
        }

        /// <summary>
        /// CaseId and DueDate stay nullable, while a null CreatedDate from ReadDate falls back to
        /// DateTime.MinValue.
        /// </summary>
        private static ClientFeeItem MapFee(SqliteDataReader reader)
        {
            return new ClientFeeItem
            {
                FeeId = reader.GetInt32(0),
                ClientId = reader.GetInt32(1),
                CaseId = reader.IsDBNull(2) ? (int?)null : reader.GetInt32(2),
                FeeType = reader.GetString(3),
                Description = reader.GetString(4),
                Amount = (decimal)reader.GetDouble(5),
                PaidAmount = (decimal)reader.GetDouble(6),
                DueDate = SqliteHelper.ReadDate(reader, 7),
                Status = reader.GetString(8),
                CreatedDate = SqliteHelper.ReadDate(reader, 9) ?? DateTime.MinValue
            };
        }
    }
}
