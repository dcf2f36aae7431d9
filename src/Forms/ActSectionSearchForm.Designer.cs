using System;
using System.Drawing;
using System.Windows.Forms;
using Talromex.Utilities;

namespace Talromex.Forms
{
    public partial class ActSectionSearchForm
    {
        private System.ComponentModel.IContainer components = null;

        private Panel headerPanel = null;
        private Label lblHeading = null;
        private Label lblSubHeading = null;

        private Panel centerPanel = null;
        private Panel card = null;
        private Label lblActCaption = null;
        private Panel actBox = null;
        private Label lblActIcon = null;
        private TextBox txtAct = null;
        private Label lblSectionCaption = null;
        private Panel sectionBox = null;
        private Label lblSectionIcon = null;
        private TextBox txtSection = null;
        private Button btnSearch = null;
        private Label lblHint = null;

        private Panel statusBar = null;
        private Label lblStatus = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();

            this.SuspendLayout();

            // Header
            this.headerPanel = new Panel
            {
                Dock = DockStyle.Top,
                Height = 64,
                BackColor = AppConstants.SidebarDark
            };
            this.lblHeading = new Label
            {
                Text = "📜  Act & Section Search",
                Dock = DockStyle.Top,
                Height = 36,
                ForeColor = AppConstants.White,
                Font = new Font("Segoe UI", 15F, FontStyle.Bold),
                Padding = new Padding(18, 8, 0, 0)
            };
            this.lblSubHeading = new Label
            {
                Text = "Find judgements that cite a particular Act / statute and section.",
                Dock = DockStyle.Top,
                Height = 24,
                ForeColor = AppConstants.SidebarText,
                Font = new Font("Segoe UI", 8.5F),
                Padding = new Padding(20, 0, 0, 0)
            };
            this.headerPanel.Controls.Add(this.lblSubHeading);
            this.headerPanel.Controls.Add(this.lblHeading);

            // Centre
            this.centerPanel = new Panel
            {
                Dock = DockStyle.Fill,
                BackColor = AppConstants.ContentBg
            };

            this.card = new Panel
            {
                Size = new Size(580, 300),
                BackColor = AppConstants.White,
                BorderStyle = BorderStyle.FixedSingle,
                Anchor = AnchorStyles.None
            };

            this.lblActCaption = new Label
            {
                Text = "Act / Statute name",
                Location = new Point(28, 26),
                AutoSize = true,
                Font = new Font("Segoe UI", 9.5F, FontStyle.Bold),
                ForeColor = AppConstants.TextDark,
                BackColor = AppConstants.White
            };
            this.actBox = new Panel
            {
                Location = new Point(28, 50),
                Size = new Size(524, 44),
                BackColor = AppConstants.White,
                BorderStyle = BorderStyle.FixedSingle
            };
            this.lblActIcon = new Label
            {
                Text = "📜",
                Dock = DockStyle.Left,
                Width = 42,
                Font = new Font("Segoe UI Emoji", 12F),
                ForeColor = AppConstants.TextMuted,
                TextAlign = ContentAlignment.MiddleCenter,
                BackColor = AppConstants.White
            };
            this.txtAct = new TextBox
            {
                Dock = DockStyle.Fill,
                BorderStyle = BorderStyle.None,
                Font = new Font("Segoe UI", 12F),
                BackColor = AppConstants.White
            };
            WinFormsCompat.SetPlaceholder(this.txtAct, "e.g. Negotiable Instruments Act", true);
            var actText = new Panel { Dock = DockStyle.Fill, Padding = new Padding(0, 9, 10, 0), BackColor = AppConstants.White };
            actText.Controls.Add(this.txtAct);
            this.actBox.Controls.Add(actText);
            this.actBox.Controls.Add(this.lblActIcon);

            this.lblSectionCaption = new Label
            {
                Text = "Section",
                Location = new Point(28, 110),
                AutoSize = true,
                Font = new Font("Segoe UI", 9.5F, FontStyle.Bold),
                ForeColor = AppConstants.TextDark,
                BackColor = AppConstants.White
            };
            this.sectionBox = new Panel
            {
                Location = new Point(28, 134),
                Size = new Size(524, 44),
                BackColor = AppConstants.White,
                BorderStyle = BorderStyle.FixedSingle
            };
            this.lblSectionIcon = new Label
            {
                Text = "§",
                Dock = DockStyle.Left,
                Width = 42,
                Font = new Font("Segoe UI", 13F, FontStyle.Bold),
                ForeColor = AppConstants.TextMuted,
                TextAlign = ContentAlignment.MiddleCenter,
                BackColor = AppConstants.White
            };
            this.txtSection = new TextBox
            {
                Dock = DockStyle.Fill,
                BorderStyle = BorderStyle.None,
                Font = new Font("Segoe UI", 12F),
                BackColor = AppConstants.White
            };
            WinFormsCompat.SetPlaceholder(this.txtSection, "e.g. 138", true);
            this.txtSection.KeyDown += new KeyEventHandler(this.Input_KeyDown);
            var secText = new Panel { Dock = DockStyle.Fill, Padding = new Padding(0, 9, 10, 0), BackColor = AppConstants.White };
            secText.Controls.Add(this.txtSection);
            this.sectionBox.Controls.Add(secText);
            this.sectionBox.Controls.Add(this.lblSectionIcon);

            this.btnSearch = new Button
            {
                Text = "Search",
                Size = new Size(524, 46),
                Location = new Point(28, 200),
                FlatStyle = FlatStyle.Flat,
                BackColor = AppConstants.SidebarSelected,
                ForeColor = AppConstants.White,
                Font = new Font("Segoe UI", 11F, FontStyle.Bold),
                Cursor = Cursors.Hand
            };
            this.btnSearch.FlatAppearance.BorderSize = 0;
            this.btnSearch.Click += new EventHandler(this.BtnSearch_Click);

            this.lblHint = new Label
            {
                Text = "Both fields are matched within the judgement text. Leave one blank to search by the other.",
                Location = new Point(28, 256),
                Size = new Size(524, 32),
                Font = new Font("Segoe UI", 8.5F),
                ForeColor = AppConstants.TextMuted,
                BackColor = AppConstants.White
            };

            this.card.Controls.Add(this.lblActCaption);
            this.card.Controls.Add(this.actBox);
            this.card.Controls.Add(this.lblSectionCaption);
            this.card.Controls.Add(this.sectionBox);
            this.card.Controls.Add(this.btnSearch);
            this.card.Controls.Add(this.lblHint);

            this.centerPanel.Controls.Add(this.card);
            this.centerPanel.Resize += (_, _) => this.LayoutCenter();

            // Status bar
            this.statusBar = new Panel
            {
                Dock = DockStyle.Bottom,
                Height = 26,
                BackColor = AppConstants.SidebarDark
            };
            this.lblStatus = new Label
            {
                Dock = DockStyle.Fill,
                Text = "Ready.",
                ForeColor = AppConstants.SidebarText,
                Font = new Font("Segoe UI", 8.5F),
                TextAlign = ContentAlignment.MiddleLeft,
                Padding = new Padding(12, 0, 0, 0)
            };
            this.statusBar.Controls.Add(this.lblStatus);

            // Form
            this.Controls.Add(this.centerPanel);
            this.Controls.Add(this.statusBar);
            this.Controls.Add(this.headerPanel);

            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = AppConstants.ContentBg;
            this.Text = "Act & Section Search  -  TALROMEX";
            this.StartPosition = FormStartPosition.CenterParent;
            this.MinimumSize = new Size(720, 480);
            this.Size = new Size(900, 560);
            this.Load += new EventHandler(this.ActSectionSearchForm_Load);

            this.ResumeLayout(true);
        }

        private void LayoutCenter()
        {
            this.card.Location = new Point(
                Math.Max(0, (this.centerPanel.Width - this.card.Width) / 2),
                Math.Max(0, (this.centerPanel.Height - this.card.Height) / 2));
        }
    }
}
