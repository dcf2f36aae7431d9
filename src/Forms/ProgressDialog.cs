using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Talromex.Services;
using Talromex.Utilities;

namespace Talromex.Forms
{
    /// <summary>
    /// Modal "working..." dialog that runs a blocking operation on a background thread while
    /// keeping the UI responsive, with a progress bar, a live status line and a Cancel button.
    /// The form closes itself when the work finishes and exposes the work result in
    /// <see cref="ResultCount"/>.
    /// </summary>
    public sealed class ProgressDialog : BaseForm
    {
        // ---------- UI ----------
        private Label lblStatus = null!;
        private ProgressBar bar = null!;
        private Button btnCancel = null!;

        // ---------- state ----------
        private readonly Func<IProgress<IndexProgress>, CancellationToken, int> _work;
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();

        /// <summary>Result of the completed work, or 0 if cancelled/failed.</summary>
        public int ResultCount { get; private set; }

        /// <summary>If the work threw, the exception is captured here.</summary>
        public Exception? Error { get; private set; }

        public ProgressDialog(string title, Func<IProgress<IndexProgress>, CancellationToken, int> work)
        {
            _work = work ?? throw new ArgumentNullException(nameof(work));
            BuildUi(string.IsNullOrWhiteSpace(title) ? "Working..." : title);
        }

        private void BuildUi(string title)
        {
            Text = title + "  -  TALROMEX";
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ControlBox = false; // the dialog is closed by the Cancel button or when the work ends
            ClientSize = new System.Drawing.Size(460, 150);
            BackColor = AppConstants.ContentBg;

            lblStatus = new Label
            {
                Text = "Starting...",
                AutoEllipsis = true,
                Location = new System.Drawing.Point(20, 22),
                Size = new System.Drawing.Size(420, 24),
                Font = new System.Drawing.Font("Segoe UI", 9.5f),
                ForeColor = AppConstants.TextDark,
            };

            bar = new ProgressBar
            {
                Location = new System.Drawing.Point(20, 54),
                Size = new System.Drawing.Size(420, 22),
                Style = ProgressBarStyle.Marquee,
                MarqueeAnimationSpeed = 40,
            };

            btnCancel = UiTheme.CreateSecondaryButton("Cancel", 100);
            btnCancel.Location = new System.Drawing.Point(340, 96);
            btnCancel.Click += BtnCancel_Click;

            Controls.Add(lblStatus);
            Controls.Add(bar);
            Controls.Add(btnCancel);
        }

        /// <summary>
        /// async void is acceptable only because every exception is caught below. The work starts
        /// only once the form is visible, so the closing calls run against a shown modal dialog.
        /// </summary>
        protected override async void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Progress<T> is created here on the UI thread and captures its
            // SynchronizationContext, so OnProgress runs on the UI thread and may touch controls
            // directly.
            var progress = new Progress<IndexProgress>(OnProgress);
            try
            {
                // Cancellation is cooperative. The token stops the task only if it has not started
                // yet; after that, _work must observe it. If the work returns normally after a
                // cancel, the result still counts as OK. ResultCount is never assigned on cancel
                // or failure, so it stays 0.
                ResultCount = await Task.Run(() => _work(progress, _cts.Token), _cts.Token);
                DialogResult = DialogResult.OK;
            }
            catch (OperationCanceledException)
            {
                DialogResult = DialogResult.Cancel;
            }
            catch (Exception ex)
            {
                Error = ex;
                DialogResult = DialogResult.Abort;
            }
            // Reached on every branch, so the dialog always closes once the work ends.
            Close();
        }

        /// <summary>
        /// Progress updates from the worker. Switches the bar to an exact count once
        /// <see cref="IndexProgress.Total"/> is known and shows the worker's message (or a count).
        /// </summary>
        private void OnProgress(IndexProgress p)
        {
            // A Total of 0 or less means the total is still unknown, so the bar stays in marquee
            // mode.
            if (p.Total > 0)
            {
                if (bar.Style != ProgressBarStyle.Continuous) bar.Style = ProgressBarStyle.Continuous;
                bar.Maximum = p.Total;
                // Maximum is set before Value, and Value is clamped because ProgressBar throws
                // outside Minimum..Maximum. Done 120 with Total 100 shows as 100.
                bar.Value = Math.Max(0, Math.Min(p.Done, p.Total));
            }
            lblStatus.Text = string.IsNullOrWhiteSpace(p.Message)
                ? $"Processing {p.Done:N0} of {p.Total:N0}..."
                : p.Message;
        }

        private void BtnCancel_Click(object? sender, EventArgs e)
        {
            // Disabled so repeated clicks do nothing. The dialog stays open until the worker
            // actually returns.
            btnCancel.Enabled = false;
            lblStatus.Text = "Cancelling...";
            _cts.Cancel();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _cts.Dispose();
            base.Dispose(disposing);
        }
    }
}
