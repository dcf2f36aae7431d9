/*
 * Reads and writes task rows in the tbl_tasks SQLite table. Each public method opens its own
 * connection through SqliteHelper and disposes it before returning, and the class keeps no fields,
 * so calls share no state. Insert and Update share Bind for the eight editable columns. GetAll
 * turns rows into TaskItem objects through Map, whose column positions follow SelectColumns.
 * SQLite, not the caller, stamps CreatedDate and ModifiedDate.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Talromex.Models;
using Talromex.Utilities;
using Microsoft.Data.Sqlite;

namespace Talromex.Repositories;

public sealed class TaskRepository : ITaskRepository
{
    /// <summary>
    /// The column order here fixes the ordinals that Map reads, so reordering it means renumbering
    /// Map.
    /// </summary>
    private const string SelectColumns =
        "TaskID, Title, Description, LinkedCase, AssignedTo, Priority, Status, DueDate, CompletedDate, CreatedDate, ModifiedDate";

    public IReadOnlyList<TaskItem> GetAll()
    {
        // Tasks with a due date come first, because (DueDate IS NULL) is 0 for them and 1
        // otherwise. Ties are then ordered by due date, then by newest TaskID.
        const string sql = $@"SELECT {SelectColumns}
            FROM tbl_tasks
            ORDER BY (DueDate IS NULL), DueDate ASC, TaskID DESC";

        var list = new List<TaskItem>();
        using var connection = SqliteHelper.OpenConnection();
        using var cmd = connection.CreateCommand();
        cmd.CommandText = sql;
        using var reader = cmd.ExecuteReader();
        while (reader.Read())
            list.Add(Map(reader));
        return list;
    }

    public int Insert(TaskItem item)
    {
        // CreatedDate and ModifiedDate come from SQLite's datetime('now'), which is UTC, so any
        // values set on the item are ignored. The new TaskID is returned.
        const string sql = @"INSERT INTO tbl_tasks
                (Title, Description, LinkedCase, AssignedTo, Priority, Status, DueDate, CompletedDate, CreatedDate, ModifiedDate)
            VALUES
                (@Title, @Description, @LinkedCase, @AssignedTo, @Priority, @Status, @DueDate, @CompletedDate, datetime('now'), datetime('now'))";

        using var connection = SqliteHelper.OpenConnection();
        return SqliteHelper.ExecuteInsertAndGetId(connection, sql, cmd => Bind(cmd, item));
    }

    public void Update(TaskItem item)
    {
        const string sql = @"UPDATE tbl_tasks SET
                Title = @Title, Description = @Description, LinkedCase = @LinkedCase,
                AssignedTo = @AssignedTo, Priority = @Priority, Status = @Status,
                DueDate = @DueDate, CompletedDate = @CompletedDate, ModifiedDate = datetime('now')
            WHERE TaskID = @TaskID";

        using var connection = SqliteHelper.OpenConnection();
        using var cmd = connection.CreateCommand();
        cmd.CommandText = sql;
        Bind(cmd, item);
        // TaskID is bound only here because Bind also serves Insert. An id that matches no row
        // updates nothing and raises no error.
        cmd.Parameters.AddWithValue("@TaskID", item.TaskId);
        cmd.ExecuteNonQuery();
    }

    public void Delete(int taskId)
    {
        using var connection = SqliteHelper.OpenConnection();
        using var cmd = connection.CreateCommand();
        cmd.CommandText = "DELETE FROM tbl_tasks WHERE TaskID = @TaskID";
        cmd.Parameters.AddWithValue("@TaskID", taskId);
        cmd.ExecuteNonQuery();
    }

    private static void Bind(SqliteCommand cmd, TaskItem item)
    {
        cmd.Parameters.AddWithValue("@Title", item.Title);
        cmd.Parameters.AddWithValue("@Description", item.Description);
        cmd.Parameters.AddWithValue("@LinkedCase", item.LinkedCase);
        cmd.Parameters.AddWithValue("@AssignedTo", item.AssignedTo);
        cmd.Parameters.AddWithValue("@Priority", item.Priority);
        cmd.Parameters.AddWithValue("@Status", item.Status);
        // Null dates are passed as DBNull so the column is stored as SQL NULL.
        cmd.Parameters.AddWithValue("@DueDate", (object?)SqliteHelper.ToIsoDate(item.DueDate) ?? DBNull.Value);
        cmd.Parameters.AddWithValue("@CompletedDate", (object?)SqliteHelper.ToIsoDate(item.CompletedDate) ?? DBNull.Value);
    }

    /// <summary>
    /// Missing created or modified dates become DateTime.MinValue, while due and completed dates
    /// stay null.
    /// </summary>
    private static TaskItem Map(SqliteDataReader reader) => new()
    {
        TaskId = reader.GetInt32(0),
        Title = reader.GetString(1),
        Description = reader.GetString(2),
        LinkedCase = reader.GetString(3),
        AssignedTo = reader.GetString(4),
        Priority = reader.GetString(5),
        Status = reader.GetString(6),
        DueDate = SqliteHelper.ReadDate(reader, 7),
        CompletedDate = SqliteHelper.ReadDate(reader, 8),
        CreatedDate = SqliteHelper.ReadDate(reader, 9) ?? DateTime.MinValue,
        ModifiedDate = SqliteHelper.ReadDate(reader, 10) ?? DateTime.MinValue
    };
}
