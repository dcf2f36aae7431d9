/*
 * Declares one Insert that takes a source, a message and a stack trace string.
 */
namespace Talromex.Repositories
{
    public interface IExceptionLogRepository
    {
        void Insert(string source, string message, string stackTrace);
    }
}
