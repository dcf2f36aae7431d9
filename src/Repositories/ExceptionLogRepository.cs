/*
 * Writes one exception record per call into tbl_exception_log, opening and disposing a connection
 * each time.
 */
using Talromex.Utilities;

namespace Talromex.Repositories
{
    public sealed class ExceptionLogRepository : IExceptionLogRepository
    {
        public void Insert(string source, string message, string stackTrace)
        {
            using (var conn = SqliteHelper.OpenConnection())
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = @"INSERT INTO tbl_exception_log (Source, Message, StackTrace)
            VALUES (@Source, @Message, @StackTrace)";
                cmd.Parameters.AddWithValue("@Source", source);
                cmd.Parameters.AddWithValue("@Message", message);
                // A null stack trace is stored as SQL NULL rather than being passed as a null
                // parameter value.
                cmd.Parameters.AddWithValue("@StackTrace", (object)stackTrace ?? System.DBNull.Value);
                cmd.ExecuteNonQuery();
            }
        }
    }
}
