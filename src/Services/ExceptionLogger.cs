using System.IO;

using Talromex.Repositories;

namespace Talromex.Services;

/// <summary>
/// Primary log sink is the <c>tbl_exception_log</c> table; a per-day file under
/// <c>Logs</c> beside the program is a best-effort append so a DB-write failure does not
/// lose the message (or vice versa). Neither write ever throws.
/// </summary>
public sealed class ExceptionLogger : IExceptionLogger
{
    /// <summary>
    /// Static so all instances serialize their appends to the shared daily file.
    /// </summary>
    private static readonly object FileLock = new();
    private readonly IExceptionLogRepository _repository;

    public ExceptionLogger(IExceptionLogRepository repository)
    {
        _repository = repository;
    }

    public void Log(Exception ex, string? source = null)
    {
        // Only the message and stack trace are kept. The exception type and inner exceptions are
        // not recorded.
        Log(ex.Message, source, ex.StackTrace);
    }

    public void Log(string message, string? source = null)
    {
        Log(message, source, null);
    }

    private void Log(string message, string? source, string? stackTrace)
    {
        // Best-effort DB write first — a failure here must not prevent the
        // file fallback below from running.
        try
        {
            // A null source is stored as "Application" here but written as "App" in the file line.
            _repository.Insert(source ?? "Application", message, stackTrace);
        }
        catch
        {
            // Logging must never throw; the file save below still runs.
        }

        try
        {
            var dir = Path.Combine(AppContext.BaseDirectory, "Logs");
            Directory.CreateDirectory(dir);
            // Local time, so a new file starts at local midnight, named talromex_yyyyMMdd.log.
            var path = Path.Combine(dir, $"talromex_{DateTime.Now:yyyyMMdd}.log");
            var line =
                $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] [{source ?? "App"}] {message}" +
                Environment.NewLine + stackTrace + Environment.NewLine;
            lock (FileLock)
            {
                File.AppendAllText(path, line);
            }
        }
        catch
        {
            // Logging must never throw.
        }
    }
}
