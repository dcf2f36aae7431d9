using Talromex.Models;
using Talromex.Utilities;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Talromex.Repositories;

/// <summary>
/// MySQL-side access to the case catalogue (tblcase) — used by the dashboard's
/// Long Notes panel, which reads <c>tblcase.LongNote</c>. This repository is
/// read-only.
/// </summary>
public sealed class CaseMySqlRepository : ICaseMySqlRepository
{
    /// <summary>
    /// The most recent tblcase.ModifiedDate — read in a single round trip — used
    /// to tell whether the database has changed since it was last loaded.
    /// </summary>
    public DateTime? GetLatestModifiedDate()
    {
        // Each call opens its own connection and disposes it on return.
        using var connection = new MySqlConnection(AppConstants.MySqlConnectionString);
        connection.Open();

        using var cmd = new MySqlCommand("SELECT MAX(ModifiedDate) FROM tblcase", connection);
        var scalar = cmd.ExecuteScalar();
        // MAX over an empty table, or over only NULL dates, returns NULL, which is reported as
        // null.
        return scalar is null or DBNull ? null : Convert.ToDateTime(scalar);
    }

    /// <summary>
    /// Most recent cases that carry a saved LongNote, newest first. The columns
    /// may come back as BLOBs — hence <see cref="BlobText.ToText(object?)"/>
    /// rather than assuming a string.
    /// </summary>
    public IReadOnlyList<CaseLongNote> GetRecentLongNotes(int limit)
    {
        var items = new List<CaseLongNote>();
        using var connection = new MySqlConnection(AppConstants.MySqlConnectionString);
        connection.Open();

        using var cmd = new MySqlCommand(
            "SELECT case_number, case_topic, judgement_id, LongNote, case_date, ModifiedDate " +
            "FROM tblcase WHERE LongNote IS NOT NULL AND LENGTH(LongNote) > 0 " +
            "ORDER BY COALESCE(case_date, ModifiedDate) DESC LIMIT @limit", connection);
        cmd.Parameters.AddWithValue("@limit", limit);

        using var reader = cmd.ExecuteReader();
        while (reader.Read())
        {
            var caseNumber = BlobText.ToText(reader["case_number"]).Trim();
            var topic = BlobText.ToText(reader["case_topic"]).Trim();
            var note = CollapseWhitespace(BlobText.ToText(reader["LongNote"]));
            // Notes that are only whitespace are skipped, so fewer than limit items can come back.
            if (string.IsNullOrWhiteSpace(note)) continue;

            items.Add(new CaseLongNote
            {
                Title = !string.IsNullOrEmpty(caseNumber) ? caseNumber
                      : !string.IsNullOrEmpty(topic) ? topic
                      : "Case",
                Note = note,
                Date = ReadDate(reader["case_date"]) ?? ReadDate(reader["ModifiedDate"]),
                JudgementId = BlobText.ToText(reader["judgement_id"]).Trim(),
                CaseNumber = caseNumber,
            });
        }

        return items;
    }

    private static DateTime? ReadDate(object? value)
    {
        if (value is null or DBNull) return null;
        if (value is DateTime dt) return dt;
        var text = BlobText.ToText(value).Trim();
        // The text is parsed with the current culture. Text that doesn't parse gives null rather
        // than an error.
        return text.Length == 0 ? null : DateTime.TryParse(text, out var parsed) ? parsed : null;
    }

    /// <summary>
    /// Any run of whitespace, line breaks included, becomes one space. For example, "a\r\n\r\n  b"
    /// becomes "a b".
    /// </summary>
    private static string CollapseWhitespace(string text) =>
        string.IsNullOrEmpty(text) ? string.Empty : Regex.Replace(text, @"\s+", " ").Trim();
}
