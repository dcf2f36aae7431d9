/*
 * Shows the download address, a status line and a progress bar. Update downloads the new build
 * with progress reporting and a cancellation token, then passes the downloaded file's path to
 * ApplyUpdateAndRestart and exits the application. While a download runs, _cancellation is
 * non-null: closing the form is blocked, and Cancel cancels the token instead of closing. A failed
 * download or a failed hand-off re-enables Update and reports the error.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Talromex.Services;
using Talromex.Utilities;

namespace Talromex.Forms
{
    /// <summary>
    /// Downloads the latest build from the update address, then hands it to the updater and exits
    /// so that the executable can be replaced. A failed or cancelled download leaves the program
    /// running.
    /// </summary>
    public class AppUpdateForm : BaseForm
    {
        private readonly IAppUpdateService _updateService;
        private readonly IExceptionLogger _logger;
        private readonly ProgressBar progressBar = new ProgressBar { Dock = DockStyle.Top, Height = 22, Minimum = 0, Maximum = 100 };
        private readonly Label lblStatus;
        private readonly Button btnUpdate;
        private readonly Button btnCancel;
        /// <summary>
        /// Non-null only while a download is in progress. Both FormClosing and Cancel use it as the
        /// busy flag.
        /// </summary>
        private CancellationTokenSource? _cancellation;

        public AppUpdateForm(IAppUpdateService updateService, IExceptionLogger logger)
        {
            _updateService = updateService;
            _logger = logger;

            // The top-docked children are added bottom-first, so the label "Download from" appears
            // first, then the address box, the progress bar and the status line.
            var body = new Panel { Dock = DockStyle.Fill, Padding = new Padding(20, 16, 20, 8), BackColor = AppConstants.LightPanel };
            lblStatus = new Label { Dock = DockStyle.Top, Height = 30, Text = "Press Update to download the latest version.", ForeColor = AppConstants.TextDark, TextAlign = ContentAlignment.MiddleLeft };
            body.Controls.Add(lblStatus);
            body.Controls.Add(progressBar);
            body.Controls.Add(new TextBox { Dock = DockStyle.Top, ReadOnly = true, Text = updateService.DownloadUrl, BackColor = AppConstants.White, BorderStyle = BorderStyle.FixedSingle });
            body.Controls.Add(UiTheme.CreateFieldLabel("Download from"));

            btnUpdate = UiTheme.CreatePrimaryButton("Update", 110);
            btnUpdate.Click += BtnUpdate_Click;
            btnCancel = UiTheme.CreateSecondaryButton("Cancel", 110);
            btnCancel.Click += BtnCancel_Click;
            var buttons = new FlowLayoutPanel
            {
                Dock = DockStyle.Bottom, Height = 54, FlowDirection = FlowDirection.RightToLeft,
                Padding = new Padding(0, 8, 16, 8), BackColor = AppConstants.LightPanel
            };
            buttons.Controls.Add(btnCancel);
            buttons.Controls.Add(btnUpdate);

            Controls.Add(body);
            Controls.Add(buttons);
            Controls.Add(UiTheme.CreateHeaderPanel("Update TALROMEX", 56));
            UiTheme.ApplyFormStyle(this);
            Text = "Update App  -  TALROMEX";
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(560, 260);
            ActiveControl = btnUpdate;
            // Blocks every close, including the title-bar button, while downloading, so the user
            // must cancel first.
            FormClosing += (_, e) => e.Cancel = _cancellation != null;
        }

        private async void BtnUpdate_Click(object? sender, EventArgs e)
        {
            btnUpdate.Enabled = false;
            progressBar.Value = 0;
            lblStatus.Text = "Downloading…";
            _cancellation = new CancellationTokenSource();
            // Assigned only inside the try. The catch always returns, so the path is set wherever
            // it is used afterwards.
            string path;
            try
            {
                // A Progress<int> created on the UI thread posts its reports back to that thread.
                // Values are clamped because ProgressBar throws outside Minimum to Maximum: 105
                // shows as 100, and -3 as 0.
                path = await _updateService.DownloadAsync(new Progress<int>(p => progressBar.Value = Math.Max(0, Math.Min(100, p))), _cancellation.Token);
            }
            catch (Exception ex)
            {
                // A cancelled download is told apart by the token, not by the exception type. Any
                // failure after Cancel was pressed is therefore reported as a cancellation.
                var cancelled = _cancellation.IsCancellationRequested;
                _logger.Log(ex, nameof(AppUpdateForm));
                btnUpdate.Enabled = true;
                lblStatus.Text = cancelled ? "The download was cancelled." : "The download failed.";
                MessageBox.Show(cancelled ? "The update download was cancelled." : "Unable to download the update: " + ex.Message,
                    "Update App", MessageBoxButtons.OK, cancelled ? MessageBoxIcon.Information : MessageBoxIcon.Warning);
                return;
            }
            finally
            {
                // Runs after the catch too, clearing the busy flag on both success and failure so
                // the dialog can close again.
                _cancellation.Dispose();
                _cancellation = null;
            }

            try
            {
                // The updater replaces the executable once this process has exited.
                _updateService.ApplyUpdateAndRestart(path);
            }
            catch (Exception ex)
            {
                btnUpdate.Enabled = true;
                lblStatus.Text = "The update could not be applied.";
                MessageBox.Show("Unable to apply the update: " + ex.Message, "Update App", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            lblStatus.Text = "Restarting…";
            // _cancellation is already null here, so the FormClosing handler does not block the
            // exit.
            Application.Exit();
        }

        /// <summary>Cancels a running download; otherwise closes the dialog.</summary>
        private void BtnCancel_Click(object? sender, EventArgs e)
        {
            // During a download, Cancel only signals the token; the catch in BtnUpdate_Click
            // reports the outcome.
            if (_cancellation != null)
            {
                lblStatus.Text = "Cancelling…";
                _cancellation.Cancel();
                return;
            }

            // Setting DialogResult on a dialog shown modally closes it.
            DialogResult = DialogResult.Cancel;
        }
    }
}
