/*
 * Declares two Log overloads, one for an Exception and one for a message, each with an optional
 * source.
 */
using System;

namespace Talromex.Services
{
    public interface IExceptionLogger
    {
        void Log(Exception ex, string source = null);
        void Log(string message, string source = null);
    }
}
