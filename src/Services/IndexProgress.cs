/*
 * Immutable progress report for an indexing run: the count done out of a total, plus a status
 * message.
 */
namespace Talromex.Services;

public readonly struct IndexProgress
{
    public IndexProgress(int done, int total, string message)
    {
        Done = done;
        Total = total;
        Message = message;
    }

    public int Done { get; }

    public int Total { get; }

    public string Message { get; }
}
