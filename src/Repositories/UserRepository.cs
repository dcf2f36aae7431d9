/*
 * Reads and writes user accounts in the tbl_users SQLite table, opening one short-lived connection
 * per call. GetByUsername and Exists look a user up by the Username parameter. Insert creates an
 * active account and returns its id, and UpdatePassword and UpdateLastLogin change fields on the
 * row matching a UserID. Map builds a UserAccount using the column order of GetByUsername's
 * SELECT.
 */
using System;
using System.Data.Common;
using Talromex.Models;
using Talromex.Utilities;
using Microsoft.Data.Sqlite;

namespace Talromex.Repositories;

public sealed class UserRepository : IUserRepository
{
    public UserAccount? GetByUsername(string username)
    {
        // The column order must match the ordinals used in Map. If several rows share the
        // username, only the first row returned is mapped.
        const string sql = @"SELECT UserID, Username, PasswordHash, PasswordSalt, FullName,
                   MustChangePassword, IsActive, CreatedDate, LastLoginDate
            FROM tbl_users
            WHERE Username = @Username";

        using var connection = SqliteHelper.OpenConnection();
        using var cmd = connection.CreateCommand();
        cmd.CommandText = sql;
        cmd.Parameters.AddWithValue("@Username", username);

        using var reader = cmd.ExecuteReader();
        return reader.Read() ? Map(reader) : null;
    }

    public bool Exists(string username)
    {
        // ExecuteScalar gives null when no row matches, so any returned value, here 1, means the
        // username exists.
        const string sql = "SELECT 1 FROM tbl_users WHERE Username = @Username LIMIT 1";
        using var connection = SqliteHelper.OpenConnection();
        using var cmd = connection.CreateCommand();
        cmd.CommandText = sql;
        cmd.Parameters.AddWithValue("@Username", username);
        return cmd.ExecuteScalar() is not null;
    }

    public int Insert(UserAccount user)
    {
        // IsActive is written as 1 whatever the passed account holds, and this statement sets
        // neither CreatedDate nor LastLoginDate.
        const string sql = @"INSERT INTO tbl_users
                (Username, PasswordHash, PasswordSalt, FullName, MustChangePassword, IsActive)
            VALUES
                (@Username, @PasswordHash, @PasswordSalt, @FullName, @MustChangePassword, 1)";

        using var connection = SqliteHelper.OpenConnection();
        return SqliteHelper.ExecuteInsertAndGetId(connection, sql, cmd =>
        {
            cmd.Parameters.AddWithValue("@Username", user.Username);
            cmd.Parameters.AddWithValue("@PasswordHash", user.PasswordHash);
            cmd.Parameters.AddWithValue("@PasswordSalt", user.PasswordSalt);
            // A null FullName is sent as DBNull so it is stored as SQL NULL.
            cmd.Parameters.AddWithValue("@FullName", (object?)user.FullName ?? DBNull.Value);
            // Booleans are stored as 1 or 0, and Map reads them back through ReadBool.
            cmd.Parameters.AddWithValue("@MustChangePassword", user.MustChangePassword ? 1 : 0);
        });
    }

    /// <summary>
    /// The hash and salt are written in one statement, so they change together.
    /// </summary>
    public void UpdatePassword(int userId, string hash, string salt, bool mustChangePassword)
    {
        const string sql = @"UPDATE tbl_users
            SET PasswordHash = @Hash, PasswordSalt = @Salt, MustChangePassword = @MustChange
            WHERE UserID = @UserID";

        using var connection = SqliteHelper.OpenConnection();
        using var cmd = connection.CreateCommand();
        cmd.CommandText = sql;
        cmd.Parameters.AddWithValue("@Hash", hash);
        cmd.Parameters.AddWithValue("@Salt", salt);
        cmd.Parameters.AddWithValue("@MustChange", mustChangePassword ? 1 : 0);
        cmd.Parameters.AddWithValue("@UserID", userId);
        cmd.ExecuteNonQuery();
    }

    public void UpdateLastLogin(int userId)
    {
        // datetime('now') records the login time in UTC, as text.
        const string sql = "UPDATE tbl_users SET LastLoginDate = datetime('now') WHERE UserID = @UserID";
        using var connection = SqliteHelper.OpenConnection();
        using var cmd = connection.CreateCommand();
        cmd.CommandText = sql;
        cmd.Parameters.AddWithValue("@UserID", userId);
        cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// CreatedDate is required here: it is read with GetString and DateTime.Parse, whereas ReadDate
    /// may return LastLoginDate as null.
    /// </summary>
    private static UserAccount Map(SqliteDataReader reader) => new()
    {
        UserId = reader.GetInt32(0),
        Username = reader.GetString(1),
        PasswordHash = reader.GetString(2),
        PasswordSalt = reader.GetString(3),
        FullName = SqliteHelper.ReadString(reader, 4),
        MustChangePassword = SqliteHelper.ReadBool(reader, 5),
        IsActive = SqliteHelper.ReadBool(reader, 6),
        CreatedDate = DateTime.Parse(reader.GetString(7)),
        LastLoginDate = SqliteHelper.ReadDate(reader, 8)
    };
}
