/*
 * Stores and reads case records in the tbl_cases table of the local SQLite database, opening a new
 * connection from SqliteHelper for every call. Reads go through QueryList, which runs a SELECT of
 * SelectColumns and turns each row into a CaseItem with Map, reading columns by position. Insert
 * and Update share Bind, so both write the same set of fields from a CaseItem. The two Exists
 * overloads check for a duplicate case number ignoring case; the second skips one CaseID so a case
 * being edited does not clash with itself. Dates go in as text from SqliteHelper.ToIsoDate and
 * come back through SqliteHelper.ReadDate.
 */
using Talromex.Models;
using Talromex.Utilities;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;

namespace Talromex.Repositories;

/// <summary>
/// Local case management store — tbl_cases in the TALROMEX app database.
/// </summary>
public sealed class CaseRepository : ICaseRepository
{
    /// <summary>
    /// Map reads these columns by ordinal, so this order is its contract: CaseID is 0, ClientID 1,
    /// NextHearing 21, Remarks 25. Adding or moving a column here means shifting every later index
    /// in Map.
    /// </summary>
    private const string SelectColumns = """
        CaseID, ClientID, CnrNumber, CaseNumber, CaseType, FilingNumber, FilingDate, RegistrationDate,
                   Court, Bench, Judge, Title, Petitioner, Respondent, AppearingFor, OpposingCounsel,
                   ActsAndSections, Subject, Stage, Status, Priority, NextHearing,
                   ClientName, ClientMobile, ClientEmail, Remarks
        """;

    /// <summary>
    /// Newest cases first by CreatedDate; CaseID DESC orders rows that share the same CreatedDate.
    /// </summary>
    public IReadOnlyList<CaseItem> GetAll()
    {
        // SelectColumns is a const, so this interpolated string is a compile-time constant and no
        // runtime value is spliced into the SQL.
        const string sql = $"""
            SELECT {SelectColumns}
            FROM tbl_cases
            ORDER BY CreatedDate DESC, CaseID DESC
            """;
        return QueryList(sql);
    }

    /// <summary>
    /// Cases for one client, ordered by next hearing with the earliest first; in SQLite, NULL sorts
    /// first in ascending order, so cases with no NextHearing come before dated ones.
    /// </summary>
    public IReadOnlyList<CaseItem> GetByClientId(int clientId)
    {
        const string sql = $"""
            SELECT {SelectColumns}
            FROM tbl_cases
            WHERE ClientID = @ClientID
            ORDER BY NextHearing ASC, CaseID DESC
            """;
        // The client id is passed as a parameter through the configure callback rather than placed
        // in the SQL text.
        return QueryList(sql, cmd => cmd.Parameters.AddWithValue("@ClientID", clientId));
    }

    /// <summary>
    /// CaseID and CreatedDate are not in the column list, so their values come from the table
    /// itself; the new CaseID is not read back into item.
    /// </summary>
    public void Insert(CaseItem item)
    {
        using var connection = SqliteHelper.OpenConnection();
        using var cmd = connection.CreateCommand();
        cmd.CommandText = """
            INSERT INTO tbl_cases
                (ClientID, CnrNumber, CaseNumber, CaseType, FilingNumber, FilingDate, RegistrationDate,
                 Court, Bench, Judge, Title, Petitioner, Respondent, AppearingFor, OpposingCounsel,
                 ActsAndSections, Subject, Stage, Status, Priority, NextHearing,
                 ClientName, ClientMobile, ClientEmail, Remarks)
            VALUES
                (@ClientID, @CnrNumber, @CaseNumber, @CaseType, @FilingNumber, @FilingDate, @RegistrationDate,
                 @Court, @Bench, @Judge, @Title, @Petitioner, @Respondent, @AppearingFor, @OpposingCounsel,
                 @ActsAndSections, @Subject, @Stage, @Status, @Priority, @NextHearing,
                 @ClientName, @ClientMobile, @ClientEmail, @Remarks)
            """;
        // Bind adds every placeholder in this statement; it adds no @CaseID, which this INSERT
        // does not use.
        Bind(cmd, item);
        cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// Overwrites every stored field of the row whose CaseID matches item.CaseId; if no row
    /// matches, nothing changes and no error is raised.
    /// </summary>
    public void Update(CaseItem item)
    {
        using var connection = SqliteHelper.OpenConnection();
        using var cmd = connection.CreateCommand();
        cmd.CommandText = """
            UPDATE tbl_cases SET
                ClientID = @ClientID, CnrNumber = @CnrNumber, CaseNumber = @CaseNumber, CaseType = @CaseType,
                FilingNumber = @FilingNumber, FilingDate = @FilingDate, RegistrationDate = @RegistrationDate,
                Court = @Court, Bench = @Bench, Judge = @Judge, Title = @Title,
                Petitioner = @Petitioner, Respondent = @Respondent, AppearingFor = @AppearingFor,
                OpposingCounsel = @OpposingCounsel, ActsAndSections = @ActsAndSections, Subject = @Subject,
                Stage = @Stage, Status = @Status, Priority = @Priority, NextHearing = @NextHearing,
                ClientName = @ClientName, ClientMobile = @ClientMobile, ClientEmail = @ClientEmail,
                Remarks = @Remarks
            WHERE CaseID = @CaseID
            """;
        Bind(cmd, item);
        // Added after Bind because Bind is shared with Insert, whose SQL has no @CaseID
        // placeholder.
        cmd.Parameters.AddWithValue("@CaseID", item.CaseId);
        cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// Removes the case with this id; an id with no row simply deletes nothing.
    /// </summary>
    public void Delete(int caseId)
    {
        using var connection = SqliteHelper.OpenConnection();
        using var cmd = connection.CreateCommand();
        cmd.CommandText = "DELETE FROM tbl_cases WHERE CaseID = @CaseID";
        cmd.Parameters.AddWithValue("@CaseID", caseId);
        cmd.ExecuteNonQuery();
    }

    public bool Exists(string caseNumber)
    {
        using var connection = SqliteHelper.OpenConnection();
        using var cmd = connection.CreateCommand();
        // COLLATE NOCASE makes the match ignore ASCII letter case, so "wp/12/2020" finds
        // "WP/12/2020"; ExecuteScalar yields null when no row matches, which gives false.
        cmd.CommandText = "SELECT 1 FROM tbl_cases WHERE CaseNumber = @CaseNumber COLLATE NOCASE LIMIT 1";
        cmd.Parameters.AddWithValue("@CaseNumber", caseNumber);
        return cmd.ExecuteScalar() is not null;
    }

    /// <summary>
    /// Same duplicate check, but the row with excludeCaseId is left out, so saving an edited case
    /// against its own unchanged number is not reported as a duplicate.
    /// </summary>
    public bool Exists(string caseNumber, int excludeCaseId)
    {
        using var connection = SqliteHelper.OpenConnection();
        using var cmd = connection.CreateCommand();
        cmd.CommandText = "SELECT 1 FROM tbl_cases WHERE CaseNumber = @CaseNumber COLLATE NOCASE AND CaseID <> @CaseID LIMIT 1";
        cmd.Parameters.AddWithValue("@CaseNumber", caseNumber);
        cmd.Parameters.AddWithValue("@CaseID", excludeCaseId);
        return cmd.ExecuteScalar() is not null;
    }

    /// <summary>
    /// configure, when given, adds parameters before the query runs; GetAll passes none. The reader
    /// and connection are disposed when the method returns, after every row has been mapped.
    /// </summary>
    private static IReadOnlyList<CaseItem> QueryList(string sql, Action<SqliteCommand>? configure = null)
    {
        var list = new List<CaseItem>();
        using var connection = SqliteHelper.OpenConnection();
        using var cmd = connection.CreateCommand();
        cmd.CommandText = sql;
        configure?.Invoke(cmd);
        using var reader = cmd.ExecuteReader();
        while (reader.Read()) list.Add(Map(reader));
        return list;
    }

    /// <summary>
    /// Fills the 25 shared parameters from item; a null ClientId and null dates are bound as DBNull
    /// so the columns hold SQL NULL rather than empty text.
    /// </summary>
    private static void Bind(SqliteCommand cmd, CaseItem item)
    {
        cmd.Parameters.AddWithValue("@ClientID", item.ClientId is int id ? id : DBNull.Value);
        cmd.Parameters.AddWithValue("@CnrNumber", item.CnrNumber);
        cmd.Parameters.AddWithValue("@CaseNumber", item.CaseNumber);
        cmd.Parameters.AddWithValue("@CaseType", item.CaseType);
        cmd.Parameters.AddWithValue("@FilingNumber", item.FilingNumber);
        // The cast to object lets ?? combine the string from ToIsoDate with DBNull.Value.
        cmd.Parameters.AddWithValue("@FilingDate", SqliteHelper.ToIsoDate(item.FilingDate) ?? (object)DBNull.Value);
        cmd.Parameters.AddWithValue("@RegistrationDate", SqliteHelper.ToIsoDate(item.RegistrationDate) ?? (object)DBNull.Value);
        cmd.Parameters.AddWithValue("@Court", item.Court);
        cmd.Parameters.AddWithValue("@Bench", item.Bench);
        cmd.Parameters.AddWithValue("@Judge", item.Judge);
        cmd.Parameters.AddWithValue("@Title", item.Title);
        cmd.Parameters.AddWithValue("@Petitioner", item.Petitioner);
        cmd.Parameters.AddWithValue("@Respondent", item.Respondent);
        cmd.Parameters.AddWithValue("@AppearingFor", item.AppearingFor);
        cmd.Parameters.AddWithValue("@OpposingCounsel", item.OpposingCounsel);
        cmd.Parameters.AddWithValue("@ActsAndSections", item.ActsAndSections);
        cmd.Parameters.AddWithValue("@Subject", item.Subject);
        cmd.Parameters.AddWithValue("@Stage", item.Stage);
        cmd.Parameters.AddWithValue("@Status", item.Status);
        cmd.Parameters.AddWithValue("@Priority", item.Priority);
        cmd.Parameters.AddWithValue("@NextHearing", SqliteHelper.ToIsoDate(item.NextHearing) ?? (object)DBNull.Value);
        cmd.Parameters.AddWithValue("@ClientName", item.ClientName);
        cmd.Parameters.AddWithValue("@ClientMobile", item.ClientMobile);
        cmd.Parameters.AddWithValue("@ClientEmail", item.ClientEmail);
        cmd.Parameters.AddWithValue("@Remarks", item.Remarks);
    }

    /// <summary>
    /// Ordinals follow SelectColumns. Only ClientID and the three date columns are read with a null
    /// check; every other column is read directly with GetString.
    /// </summary>
    private static CaseItem Map(SqliteDataReader reader) => new()
    {
        CaseId = reader.GetInt32(0),
        ClientId = reader.IsDBNull(1) ? null : reader.GetInt32(1),
        CnrNumber = reader.GetString(2),
        CaseNumber = reader.GetString(3),
        CaseType = reader.GetString(4),
        FilingNumber = reader.GetString(5),
        FilingDate = SqliteHelper.ReadDate(reader, 6),
        RegistrationDate = SqliteHelper.ReadDate(reader, 7),
        Court = reader.GetString(8),
        Bench = reader.GetString(9),
        Judge = reader.GetString(10),
        Title = reader.GetString(11),
        Petitioner = reader.GetString(12),
        Respondent = reader.GetString(13),
        AppearingFor = reader.GetString(14),
        OpposingCounsel = reader.GetString(15),
        ActsAndSections = reader.GetString(16),
        Subject = reader.GetString(17),
        Stage = reader.GetString(18),
        Status = reader.GetString(19),
        Priority = reader.GetString(20),
        NextHearing = SqliteHelper.ReadDate(reader, 21),
        ClientName = reader.GetString(22),
        ClientMobile = reader.GetString(23),
        ClientEmail = reader.GetString(24),
        Remarks = reader.GetString(25)
    };
}
