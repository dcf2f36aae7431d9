namespace Talromex.Forms
{
    partial class ModuleForm
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Panel headerPanel;
        private System.Windows.Forms.Label lblHeading;
        private System.Windows.Forms.Label lblSubHeading;
        private System.Windows.Forms.Panel contentPanel;
        private System.Windows.Forms.Panel introCard;
        private System.Windows.Forms.Label lblIntro;
        private System.Windows.Forms.FlowLayoutPanel featureFlow;
        private System.Windows.Forms.Panel statusBar;
        private System.Windows.Forms.Label lblStatus;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.SuspendLayout();

            // ── Header ───────────────────────────────────────────────────────
            headerPanel = new System.Windows.Forms.Panel
            {
                Dock = System.Windows.Forms.DockStyle.Top,
                Height = 64,
                BackColor = Utilities.AppConstants.SidebarDark
            };
            lblHeading = new System.Windows.Forms.Label
            {
                Text = _descriptor.Glyph + "  " + _descriptor.Title,
                Dock = System.Windows.Forms.DockStyle.Top,
                Height = 36,
                ForeColor = Utilities.AppConstants.White,
                Font = new System.Drawing.Font("Segoe UI", 15f, System.Drawing.FontStyle.Bold),
                Padding = new System.Windows.Forms.Padding(18, 8, 0, 0)
            };
            lblSubHeading = new System.Windows.Forms.Label
            {
                Text = _descriptor.Subtitle,
                Dock = System.Windows.Forms.DockStyle.Top,
                Height = 24,
                ForeColor = Utilities.AppConstants.SidebarText,
                Font = new System.Drawing.Font("Segoe UI", 8.5f),
                Padding = new System.Windows.Forms.Padding(20, 0, 0, 0)
            };
            headerPanel.Controls.Add(lblSubHeading);
            headerPanel.Controls.Add(lblHeading);

            // ── Intro card ───────────────────────────────────────────────────
            introCard = new System.Windows.Forms.Panel
            {
                Dock = System.Windows.Forms.DockStyle.Top,
                Height = 92,
                BackColor = Utilities.AppConstants.White,
                Margin = new System.Windows.Forms.Padding(0),
                Padding = new System.Windows.Forms.Padding(18, 14, 18, 14)
            };
            introCard.Paint += (_, e) =>
            {
                using var pen = new System.Drawing.Pen(Utilities.AppConstants.CardBorder);
                e.Graphics.DrawRectangle(pen, 0, 0, introCard.Width - 1, introCard.Height - 1);
            };

            var introAccent = new System.Windows.Forms.Panel
            {
                Dock = System.Windows.Forms.DockStyle.Left,
                Width = 5,
                BackColor = Utilities.AppConstants.AccentBlue
            };
            lblIntro = new System.Windows.Forms.Label
            {
                Text = _descriptor.Description,
                Dock = System.Windows.Forms.DockStyle.Fill,
                Font = new System.Drawing.Font("Segoe UI", 10.5f),
                ForeColor = Utilities.AppConstants.TextDark,
                Padding = new System.Windows.Forms.Padding(14, 0, 0, 0)
            };
            introCard.Controls.Add(lblIntro);
            introCard.Controls.Add(introAccent);

            // ── Features flow ────────────────────────────────────────────────
            featureFlow = new System.Windows.Forms.FlowLayoutPanel
            {
                Dock = System.Windows.Forms.DockStyle.Fill,
                FlowDirection = System.Windows.Forms.FlowDirection.LeftToRight,
                WrapContents = true,
                AutoScroll = true,
                BackColor = Utilities.AppConstants.ContentBg,
                Padding = new System.Windows.Forms.Padding(2, 12, 2, 2)
            };

            contentPanel = new System.Windows.Forms.Panel
            {
                Dock = System.Windows.Forms.DockStyle.Fill,
                BackColor = Utilities.AppConstants.ContentBg,
                Padding = new System.Windows.Forms.Padding(16, 14, 16, 8)
            };
            contentPanel.Controls.Add(featureFlow);
            contentPanel.Controls.Add(introCard);

            // ── Status bar ───────────────────────────────────────────────────
            statusBar = new System.Windows.Forms.Panel
            {
                Dock = System.Windows.Forms.DockStyle.Bottom,
                Height = 26,
                BackColor = Utilities.AppConstants.SidebarDark
            };
            lblStatus = new System.Windows.Forms.Label
            {
                Dock = System.Windows.Forms.DockStyle.Fill,
                Text = _descriptor.Title + " module",
                ForeColor = Utilities.AppConstants.SidebarText,
                Font = new System.Drawing.Font("Segoe UI", 8.5f),
                TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
                Padding = new System.Windows.Forms.Padding(12, 0, 0, 0)
            };
            statusBar.Controls.Add(lblStatus);

            // ── Form ─────────────────────────────────────────────────────────
            this.Controls.Add(contentPanel);
            this.Controls.Add(statusBar);
            this.Controls.Add(headerPanel);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = Utilities.AppConstants.ContentBg;
            this.Text = _descriptor.Title + "  -  TALROMEX";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.MinimumSize = new System.Drawing.Size(900, 560);
            this.Size = new System.Drawing.Size(1180, 760);
            this.Load += ModuleForm_Load;
            this.ResumeLayout(true);
        }
    }
}
