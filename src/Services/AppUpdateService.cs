using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Talromex.Services
{
    /// <summary>
    /// Self-update: downloads the latest single-file EXE from the configured
    /// download endpoint, then hands off to a tiny detached CMD script that
    /// swaps the binary once this process exits and the file lock is released.
    /// </summary>
    public sealed class AppUpdateService : IAppUpdateService
    {
        private readonly IExceptionLogger _logger;

        /// <summary>
        /// Where the latest build is hosted. The update compares nothing, it's
        /// unconditional.
        /// </summary>
        public string DownloadUrl => "https://updates.example/downloads/talromex.exe";

        public AppUpdateService(IExceptionLogger logger)
        {
            _logger = logger;
        }

        public async Task<string> DownloadAsync(IProgress<int> percent, System.Threading.CancellationToken cancellationToken)
        {
            // Download to a temp file — never straight onto the live EXE, which
            // is locked for execution and would abort the copy mid-stream.
            string tempPath = Path.Combine(Path.GetTempPath(), $"talromex_update_{Guid.NewGuid():N}.exe");

            // OR-ing adds TLS 1.2 to the protocols already enabled instead of replacing them. The
            // setting is process-wide, so it also applies to every later request this process
            // makes.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            using (WebClient client = new WebClient())
            {
                if (percent != null)
                {
                    client.DownloadProgressChanged += (_, e) => percent.Report(e.ProgressPercentage);
                }

                // WebClient has no native CancellationToken support, so bridge one in.
                using (System.Threading.CancellationTokenRegistration _ = cancellationToken.Register(() => client.CancelAsync()))
                {
                    // CancelAsync makes this await throw rather than return, so a cancelled
                    // download never reaches the return below.
                    await client.DownloadFileTaskAsync(new Uri(DownloadUrl), tempPath);
                }

                return tempPath;
            }
        }

        public void ApplyUpdateAndRestart(string downloadedExePath)
        {
            string currentExe = Application.ExecutablePath;
            // A fresh GUID per call keeps two update attempts from overwriting each other's
            // script.
            string script = Path.Combine(Path.GetTempPath(), $"talromex_update_{Guid.NewGuid():N}.bat");

            // Loop until the copy succeeds (original process has exited and
            // released its file lock), then relaunch and clean up the temp EXE.
            // After 30 failed tries (a folder the user cannot write to) the
            // current EXE is relaunched as it is.
            string batchBody =
                "@echo off\r\n" +
                "set tries=0\r\n" +
                ":retry\r\n" +
                "ping 127.0.0.1 -n 2 >nul\r\n" +
                $"copy /y \"{downloadedExePath}\" \"{currentExe}\" >nul 2>&1\r\n" +
                "if not errorlevel 1 goto launch\r\n" +
                "set /a tries+=1\r\n" +
                "if %tries% lss 30 goto retry\r\n" +
                ":launch\r\n" +
                $"start \"\" \"{currentExe}\"\r\n" +
                $"del \"{downloadedExePath}\" >nul 2>&1\r\n" +
                "(goto) 2>nul & del \"%~f0\"\r\n";

            // The script must be on disk before cmd starts. Each retry waits about one second (two
            // pings one second apart), so 30 tries give this process roughly 30 seconds to exit.
            // The final line deletes the script while cmd is still running it.
            File.WriteAllText(script, batchBody);

            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = "cmd.exe",
                Arguments = $"/c \"{script}\"",
                WindowStyle = ProcessWindowStyle.Hidden,
                CreateNoWindow = true,
                UseShellExecute = false
            };

            try
            {
                // Process.Start returns as soon as cmd is launched. This method does not end the
                // application. The caller has to exit so the copy in the script can take the
                // lock-free EXE.
                Process.Start(startInfo);
            }
            catch (Exception exception)
            {
                _logger.Log(exception, "AppUpdateService");
                // Rethrown so the caller knows no restart is coming.
                throw;
            }
        }
    }
}
