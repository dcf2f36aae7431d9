/*
 * Looks up a judgement's RTF text by id, first in a local SQLite file when that file exists and
 * then in a MySQL database. Each source is tried with every form NormalizeIds gives for the id, in
 * order, and the first value that reads as RTF wins. An exception in one source is logged and
 * sends the lookup on to the next source. When neither source yields RTF, the result is null.
 */
using System.IO;
using Talromex.Utilities;
using Microsoft.Data.Sqlite;

namespace Talromex.Services;

public sealed class JudgementRtfStore : IJudgementRtfStore
{
    private const string InvalidValue = "System.Byte[]"; // defensive: never treat a CLR type name as payload
    private readonly IExceptionLogger _logger;

    public JudgementRtfStore(IExceptionLogger logger) => _logger = logger;
    public bool IndexExists => File.Exists(AppConstants.JudgementDbPath);

    public string? GetRtf(string judgementId)
    {
        if (string.IsNullOrWhiteSpace(judgementId)) return null;
        // A single exception ends the whole SQLite pass, including any id forms not yet tried, and
        // control moves on to the MySQL pass.
        try
        {
            foreach (var id in NormalizeIds(judgementId))
            {
                var fromIndex = QuerySqlite(id);
                if (fromIndex != null) return fromIndex;
            }
        }
        catch (Exception ex)
        {
            _logger.Log(ex, "JudgementRtfStore");
        }

        try
        {
            foreach (var id in NormalizeIds(judgementId))
            {
                var fromMySql = QueryMySql(id);
                if (fromMySql != null) return fromMySql;
            }
        }
        catch (Exception ex)
        {
            _logger.Log(ex, "JudgementRtfStore");
        }
        return null;
    }

    private string? QuerySqlite(string id)
    {
        // The file is checked on each query, so a file added or removed while the program runs is
        // noticed on the next lookup.
        if (!IndexExists) return null;
        using var conn = new SqliteConnection(AppConstants.JudgementConnectionString);
        conn.Open();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = "SELECT judgement_desc FROM tbljudgement WHERE judgement_id = @id LIMIT 1";
        cmd.Parameters.AddWithValue("@id", id);
        using var reader = cmd.ExecuteReader();
        if (!reader.Read() || reader.IsDBNull(0)) return null;
        return AsRtf(ReadValue(reader.GetValue(0)));
    }

    private static string? QueryMySql(string id)
    {
        using var conn = new MySqlConnector.MySqlConnection(AppConstants.MySqlConnectionString);
        conn.Open();
        // An id that parses as a whole number is bound as a long, so "12" is sent as a number;
        // anything else, such as "12.0", is bound as text.
        object parameter = long.TryParse(id, out var numericId) ? numericId : id;
        using var cmd = new MySqlConnector.MySqlCommand("SELECT judgement_desc FROM tbljudgement WHERE judgement_id = @id LIMIT 1", conn)
        {
            CommandTimeout = 15
        };
        cmd.Parameters.AddWithValue("@id", parameter);
        using var reader = cmd.ExecuteReader();
        if (!reader.Read() || reader.IsDBNull(0)) return null;
        return AsRtf(ReadValue(reader.GetValue(0)));
    }

    private static string? ReadValue(object value)
    {
        if (value is null or DBNull) return null;
        // Byte payloads are decoded as Latin-1 so every byte maps to exactly one char.
        if (value is byte[] bytes) return bytes.Length == 0 ? null : Latin1.GetString(bytes); 
        // Any other type goes through ToString; a blank result, or the type name that ToString
        // gives a byte array, counts as no value.
        var text = value.ToString();
        return string.IsNullOrWhiteSpace(text) || text == InvalidValue ? null : text;
    }

    private static string? AsRtf(string? value)
    {
        if (string.IsNullOrEmpty(value) || value == InvalidValue) return null;
        // Leading whitespace is allowed before the {\rtf header, but the value is returned
        // untrimmed.
        var trimmed = value.TrimStart();
        return trimmed.StartsWith("{\\rtf", StringComparison.OrdinalIgnoreCase) ? value : null;
    }

    private static IEnumerable<string> NormalizeIds(string judgementId)
    {
        string trimmed = judgementId.Trim();
        yield return trimmed;
        // "12.0" yields "12.0" and then "12". "12" yields only itself, and "12.5" yields only
        // itself, whatever the machine's culture.
        if (double.TryParse(trimmed, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var numeric)
            && Math.Abs(numeric % 1) < 0.0001)
        {
            // A fractional part below 0.0001 counts as whole, and the cast drops it, so "7.00005"
            // yields "7.00005" and then "7".
            string asInt = ((long)numeric).ToString();
            if (!string.Equals(asInt, trimmed, StringComparison.Ordinal)) yield return asInt;
        }
    }

    private static readonly System.Text.Encoding Latin1 = System.Text.Encoding.GetEncoding(28591);
}
