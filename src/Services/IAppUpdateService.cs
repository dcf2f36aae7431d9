/*
 * Declares an update flow: a download address, an async download that reports integer progress and
 * yields a file path, and a call that applies that path.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Talromex.Services
{
    public interface IAppUpdateService
    {
        string DownloadUrl { get; }

        Task<string> DownloadAsync(IProgress<int> percent, CancellationToken cancellationToken);

        void ApplyUpdateAndRestart(string downloadedExePath);
    }
}
