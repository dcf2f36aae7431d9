/*
 * Shows a borderless splash screen and, after a short delay, decides which form opens next based
 * on this computer's license. Load sets the status text and starts the timer. The first tick reads
 * the machine ID, checks the local license and its demo or expiry status, and then either closes
 * with a warning, opens the dashboard or opens registration. The form that opens takes over, and
 * closing it also closes the hidden splash.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Talromex.Services;
using Talromex.Utilities;
using Microsoft.Extensions.DependencyInjection;

namespace Talromex.Forms;

public class SplashForm : BaseForm
{
    private readonly IServiceProvider _services;
    private readonly IMachineService _machineService;
    private readonly ILicenseService _licenseService;
    private readonly IExceptionLogger _logger;

    private IContainer components;
    private Label lblTitle = null;
    private Label lblSubtitle = null;
    private Label lblStatus = null;
    private ProgressBar progressBar = null;
    /// <summary>
    /// Created in InitializeComponent with a 2500 ms interval, so the license check starts about
    /// 2.5 seconds after the form loads.
    /// </summary>
    private Timer splashTimer = null;
    private Panel panelMain = null;
    private Panel progressTrack = null;

    public SplashForm(IServiceProvider services, IMachineService machineService, ILicenseService licenseService,
        IExceptionLogger logger)
    {
        _services = services;
        _machineService = machineService;
        _licenseService = licenseService;
        _logger = logger;
        InitializeComponent();
        UiTheme.ApplyFormStyle(this);
    }

    private void SplashForm_Load(object sender, EventArgs e)
    {
        lblSubtitle.Text = "Bombay High Court & Supreme Court Online";
        lblStatus.Text = "Checking license for this computer...";
        progressBar.Style = ProgressBarStyle.Marquee;
        splashTimer.Start();
    }

    private void SplashTimer_Tick(object? sender, EventArgs e)
    {
        // Stopped first so the check runs only once; left running, it would repeat every 2.5
        // seconds and open another form each time.
        splashTimer.Stop();
        try
        {
            var machineId = _machineService.GetMachineId();

            // Stored before any branch, so it is set even when no valid license is found and
            // registration opens.
            ApplicationSession.MachineId = machineId;

            if (_licenseService.HasValidLocalLicense(machineId))
            {
                var demo = _licenseService.GetDemoStatus(machineId);
                // Clock tampering is checked before expiry, so a clock that was set back is
                // reported even if the license would otherwise look current.
                if (demo.IsClockTampered)
                {
                    lblStatus.Text = "System clock change detected.";
                    MessageBox.Show(
                        "The system clock appears to have been set back.\n\n" +
                        "Please set your computer's date and time correctly to continue using TALROMEX.",
                        "TALROMEX", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    Close();
                    return;
                }
                if (demo.IsExpired)
                {
                    var remindLabel = demo.IsDemo ? "demo" : "license";
                    lblStatus.Text = $"{(demo.IsDemo ? "Demo" : "License")} period has expired.";
                    // The expiry date is converted to local time before it is formatted as
                    // day-month-year.
                    MessageBox.Show($"Your {remindLabel} expired on {demo.ExpiryDate.ToLocalTime():dd-MM-yyyy}.\n\n" +
                                    "Please contact the vendor to continue using TALROMEX.",
                        demo.IsDemo ? "TALROMEX Demo Expired" : "TALROMEX License Expired",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    Close();
                    return;
                }

                ApplicationSession.CurrentRegistration = _licenseService.GetActiveRegistration(machineId);
                var label = demo.IsDemo ? "Demo verified" : "License verified";
                // With DaysRemaining 1 or 0 the text reads "Last day..."; with 5 it reads "5 days
                // remaining...".
                lblStatus.Text = demo.DaysRemaining <= 1
                    ? $"{label}. Last day..."
                    : $"{label}. {demo.DaysRemaining} days remaining...";
                OpenForm(_services.GetRequiredService<DashboardForm>());
                return;
            }

            lblStatus.Text = "No valid license on this PC. Opening registration...";
            OpenForm(_services.GetRequiredService<RegistrationForm>());
        }
        catch (Exception exception)
        {
            // Any exception from the machine ID, the license lookups or resolving the next form
            // ends up here, and the splash closes.
            _logger.Log(exception, nameof(SplashForm));
            MessageBox.Show("Startup error: " + exception.Message, "TALROMEX", MessageBoxButtons.OK,
                MessageBoxIcon.Error);
            Close();
        }
    }

    /// <summary>
    /// Hides rather than closes the splash, then closes it when the next form closes, so it does
    /// not stay open unseen.
    /// </summary>
    private void OpenForm(Form next)
    {
        next.Show();
        Hide();
        next.FormClosed += (_, _) => Close();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        components = new Container();
        panelMain = new Panel();
        lblStatus = new Label();
        progressTrack = new Panel();
        progressBar = new ProgressBar();
        lblSubtitle = new Label();
        lblTitle = new Label();
        splashTimer = new Timer(components);
        panelMain.SuspendLayout();
        progressTrack.SuspendLayout();
        SuspendLayout();
        // 
        // panelMain
        // 
        panelMain.BackColor = AppConstants.DarkBlue;
        panelMain.Controls.Add(lblStatus);
        panelMain.Controls.Add(progressTrack);
        panelMain.Controls.Add(lblSubtitle);
        panelMain.Controls.Add(lblTitle);
        panelMain.Dock = DockStyle.Fill;
        panelMain.Location = new Point(0, 0);
        panelMain.Name = "panelMain";
        panelMain.Padding = new Padding(46, 51, 46, 34);
        panelMain.Size = new Size(516, 278);
        panelMain.TabIndex = 0;
        // 
        // lblStatus
        // 
        lblStatus.Dock = DockStyle.Bottom;
        lblStatus.Font = new Font("Segoe UI", 9.5f);
        lblStatus.ForeColor = Color.FromArgb(200, 210, 225);
        lblStatus.Location = new Point(46, 214);
        lblStatus.Name = "lblStatus";
        lblStatus.Size = new Size(424, 30);
        lblStatus.TabIndex = 0;
        lblStatus.Text = "Loading...";
        lblStatus.TextAlign = ContentAlignment.MiddleCenter;
        // 
        // progressTrack
        // 
        progressTrack.BackColor = Color.FromArgb(30, 65, 115);
        progressTrack.Controls.Add(progressBar);
        progressTrack.Dock = DockStyle.Top;
        progressTrack.Location = new Point(46, 183);
        progressTrack.Margin = new Padding(0, 38, 0, 0);
        progressTrack.Name = "progressTrack";
        progressTrack.Size = new Size(424, 11);
        progressTrack.TabIndex = 1;
        // 
        // progressBar
        // 
        progressBar.BackColor = Color.FromArgb(30, 65, 115);
        progressBar.Dock = DockStyle.Fill;
        progressBar.ForeColor = AppConstants.Gold;
        progressBar.Location = new Point(0, 0);
        progressBar.MarqueeAnimationSpeed = 40;
        progressBar.Name = "progressBar";
        progressBar.Size = new Size(424, 11);
        progressBar.Style = ProgressBarStyle.Marquee;
        progressBar.TabIndex = 0;
        // 
        // lblSubtitle
        // 
        lblSubtitle.Dock = DockStyle.Top;
        lblSubtitle.Font = new Font("Segoe UI", 10.5f);
        lblSubtitle.ForeColor = Color.White;
        lblSubtitle.Location = new Point(46, 128);
        lblSubtitle.Name = "lblSubtitle";
        lblSubtitle.Size = new Size(424, 55);
        lblSubtitle.TabIndex = 2;
        lblSubtitle.Text = "Bombay High Court & Supreme Court Online";
        lblSubtitle.TextAlign = ContentAlignment.TopCenter;
        lblSubtitle.UseMnemonic = false;
        // 
        // lblTitle
        // 
        lblTitle.Dock = DockStyle.Top;
        lblTitle.Font = new Font("Segoe UI", 36f, FontStyle.Bold);
        lblTitle.ForeColor = AppConstants.Gold;
        lblTitle.Location = new Point(46, 51);
        lblTitle.Name = "lblTitle";
        lblTitle.Size = new Size(424, 77);
        lblTitle.TabIndex = 3;
        lblTitle.Text = "TALROMEX";
        lblTitle.TextAlign = ContentAlignment.MiddleCenter;
        // 
        // splashTimer
        // 
        splashTimer.Interval = 2500;
        splashTimer.Tick += SplashTimer_Tick;
        // 
        // SplashForm
        // 
        AutoScaleDimensions = new SizeF(8f, 16f);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(516, 278);
        Controls.Add(panelMain);
        FormBorderStyle = FormBorderStyle.None;
        Name = "SplashForm";
        StartPosition = FormStartPosition.CenterScreen;
        Text = "TALROMEX";
        Load += SplashForm_Load;
        panelMain.ResumeLayout(false);
        progressTrack.ResumeLayout(false);
        ResumeLayout(false);
    }
}
