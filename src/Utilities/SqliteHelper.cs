/*
 * Opens connections from AppConstants.ConnectionString and converts values to and from SQLite:
 * dates as yyyy-MM-dd text, and booleans as integers where any nonzero value is true.
 */
using System;
using Microsoft.Data.Sqlite;

namespace Talromex.Utilities;

/// <summary>Low-level SQLite helpers.</summary>
public static class SqliteHelper
{
    public static SqliteConnection OpenConnection()
    {
        var connection = new SqliteConnection(AppConstants.ConnectionString);
        connection.Open();
        return connection;
    }

    public static string? ToIsoDate(DateTime? value) => value?.ToString("yyyy-MM-dd");

    /// <summary>
    /// DateTime.Parse reads the stored text using the current culture's rules.
    /// </summary>
    public static DateTime? ReadDate(SqliteDataReader reader, int ordinal) =>
        reader.IsDBNull(ordinal) ? null : DateTime.Parse(reader.GetString(ordinal));

    public static bool ReadBool(SqliteDataReader reader, int ordinal) =>
        !reader.IsDBNull(ordinal) && reader.GetInt32(ordinal) != 0;

    public static string? ReadString(SqliteDataReader reader, int ordinal) =>
        reader.IsDBNull(ordinal) ? null : reader.GetString(ordinal);

    /// <summary>
    /// The id comes from last_insert_rowid on the same connection, which is the rowid of the latest
    /// insert there. Parameters are cleared because that query takes none.
    /// </summary>
    public static int ExecuteInsertAndGetId(SqliteConnection conn, string sql, Action<SqliteCommand> configure)
    {
        using var cmd = conn.CreateCommand();
        cmd.CommandText = sql;
        configure(cmd);
        cmd.ExecuteNonQuery();

        cmd.CommandText = "SELECT last_insert_rowid();";
        cmd.Parameters.Clear();
        return Convert.ToInt32(cmd.ExecuteScalar());
    }
}
