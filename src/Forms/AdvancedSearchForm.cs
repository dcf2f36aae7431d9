/*
 * Lays out eleven search boxes in a four-column table, with an AND/OR choice and Search and Clear
 * buttons, inside a fixed-size card kept centred in the window. On load it asks the search service
 * whether the index exists; if it does not, every control in the card is disabled and the status
 * bar shows the index path. Search collects the trimmed box texts and the match mode into
 * AdvancedSearchCriteria, rejects empty criteria, and raises SearchRequested. The form never runs
 * the query itself.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Talromex.Models;
using Talromex.Services;
using Talromex.Utilities;

namespace Talromex.Forms
{
    /// <summary>
    /// A box for each field the judgement search can check, joined by all words (AND) or any word
    /// (OR). Blank boxes are ignored; the parent opens the results.
    /// </summary>
    public class AdvancedSearchForm : BaseForm
    {
        /// <summary>
        /// Used only for the IndexExists check when the form loads.
        /// </summary>
        private readonly ILuceneSearchService _searchService;
        private readonly TextBox txtAnyText = CreateInput();
        /// <summary>
        /// Shown with the label "Appellant" but fills the criteria's Applicant value.
        /// </summary>
        private readonly TextBox txtApplicant = CreateInput();
        private readonly TextBox txtRespondent = CreateInput();
        private readonly TextBox txtCourt = CreateInput();
        private readonly TextBox txtJudge = CreateInput();
        private readonly TextBox txtAdvocate = CreateInput();
        private readonly TextBox txtCaseNumber = CreateInput();
        private readonly TextBox txtCitation = CreateInput();
        private readonly TextBox txtCaseType = CreateInput();
        private readonly TextBox txtYear = CreateInput();
        private readonly TextBox txtHeadNote = CreateInput();
        private readonly RadioButton rdoAll = new RadioButton { Text = "All words (AND)", Checked = true, AutoSize = true, BackColor = AppConstants.White };
        private readonly RadioButton rdoAny = new RadioButton { Text = "Any word (OR)", AutoSize = true, BackColor = AppConstants.White };
        private readonly Button btnSearch;
        private readonly Button btnClear;
        private readonly Panel centerPanel;
        private readonly Panel card;
        private readonly Label lblStatus;

        /// <summary>Raised when the user runs a search; the parent opens the Results form.</summary>
        public event Action<AdvancedSearchCriteria> SearchRequested;

        public AdvancedSearchForm(ILuceneSearchService searchService)
        {
            _searchService = searchService;

            var headerPanel = UiTheme.CreateScreenHeader("🔎  Advanced Search",
                "Combine parties, court, judge, citation, year and headnote to narrow the judgements.");

            // Columns are label, box, label, box. The two label columns are fixed at 110, and the
            // two box columns split the remaining width equally.
            var fields = new TableLayoutPanel { Dock = DockStyle.Top, Height = 264, ColumnCount = 4, BackColor = AppConstants.White };
            fields.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 110F));
            fields.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            fields.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 110F));
            fields.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            // Each tuple is one table row. A null second pair, as with Any Text, makes the first
            // box span the other three columns.
            var rows = new (string, TextBox, string?, TextBox?)[]
            {
                ("Any Text", txtAnyText, null, null),
                ("Appellant", txtApplicant, "Respondent", txtRespondent),
                ("Court", txtCourt, "Judge", txtJudge),
                ("Advocate", txtAdvocate, "Case Number", txtCaseNumber),
                ("Citation", txtCitation, "Case Type", txtCaseType),
                ("Year", txtYear, "Headnote", txtHeadNote),
            };
            for (var r = 0; r < rows.Length; r++)
            {
                var (label, input, label2, input2) = rows[r];
                // Six rows of 40 take 240 of the table's 264 height.
                fields.RowStyles.Add(new RowStyle(SizeType.Absolute, 40F));
                fields.Controls.Add(FieldLabel(label), 0, r);
                fields.Controls.Add(input, 1, r);
                if (label2 == null || input2 == null)
                {
                    fields.SetColumnSpan(input, 3);
                    continue;
                }
                fields.Controls.Add(FieldLabel(label2), 2, r);
                fields.Controls.Add(input2, 3, r);
            }

            // The left padding of 110 lines the radio buttons up with the first input column, past
            // the fixed label column.
            var matchRow = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 34, BackColor = AppConstants.White, Padding = new Padding(110, 6, 0, 0) };
            matchRow.Controls.Add(rdoAll);
            matchRow.Controls.Add(rdoAny);

            btnSearch = UiTheme.CreatePrimaryButton("Search", 140);
            btnSearch.Click += (_, _) => OpenResults();
            btnClear = UiTheme.CreateSecondaryButton("Clear", 110);
            btnClear.Click += (_, _) => Clear();
            // With right-to-left flow, Clear (added first) sits at the far right and Search sits
            // to its left.
            var buttonRow = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 50, FlowDirection = FlowDirection.RightToLeft, BackColor = AppConstants.White, Padding = new Padding(0, 6, 0, 0) };
            buttonRow.Controls.Add(btnClear);
            buttonRow.Controls.Add(btnSearch);

            card = new Panel { Size = new Size(760, 390), BackColor = AppConstants.White, BorderStyle = BorderStyle.FixedSingle, Padding = new Padding(20, 16, 20, 10) };
            // Top-docked controls are added in reverse of their visual order, because WinForms
            // docks the last-added control first. The table ends up on top, then the match row,
            // then the buttons.
            card.Controls.Add(buttonRow);
            card.Controls.Add(matchRow);
            card.Controls.Add(fields);
            centerPanel = new Panel { Dock = DockStyle.Fill, BackColor = AppConstants.ContentBg };
            centerPanel.Controls.Add(card);
            // Re-centres the card whenever the space around it changes size.
            centerPanel.Resize += (_, _) => LayoutCenter();

            var statusBar = UiTheme.CreateStatusBar(out lblStatus);

            // The Fill panel is added first so it docks last and takes whatever space the header
            // and status bar leave.
            Controls.Add(centerPanel);
            Controls.Add(statusBar);
            Controls.Add(headerPanel);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = AppConstants.ContentBg;
            Text = "Advanced Search  -  TALROMEX";
            MinimumSize = new Size(860, 560);
            Size = new Size(1100, 700);
            // Pressing Enter in any box runs the search.
            AcceptButton = btnSearch;
            Load += AdvancedSearchForm_Load;
        }

        private void AdvancedSearchForm_Load(object? sender, EventArgs e)
        {
            // Centred here as well because the Resize handler may not have run with the final size
            // yet.
            LayoutCenter();
            if (!_searchService.IndexExists)
            {
                lblStatus.Text = "Index not found at: " + AppConstants.LuceneIndexPath;
                // Disabling each child of the card (the table, the match row and the button row)
                // leaves no way to start a search.
                foreach (Control control in card.Controls) control.Enabled = false;
            }
            else
            {
                lblStatus.Text = "Ready. Fill in any of the fields to begin.";
                txtAnyText.Focus();
            }
        }

        private void OpenResults()
        {
            var criteria = new AdvancedSearchCriteria
            {
                AnyText = txtAnyText.Text.Trim(),
                Applicant = txtApplicant.Text.Trim(),
                Respondent = txtRespondent.Text.Trim(),
                Court = txtCourt.Text.Trim(),
                Judge = txtJudge.Text.Trim(),
                Advocate = txtAdvocate.Text.Trim(),
                CaseNumber = txtCaseNumber.Text.Trim(),
                Citation = txtCitation.Text.Trim(),
                CaseType = txtCaseType.Text.Trim(),
                Year = txtYear.Text.Trim(),
                HeadNote = txtHeadNote.Text.Trim(),
                MatchAll = rdoAll.Checked
            };

            // Nothing is raised for empty criteria; focus returns to the first box instead.
            if (criteria.IsEmpty)
            {
                lblStatus.Text = "Please fill in at least one field to search.";
                txtAnyText.Focus();
                return;
            }

            lblStatus.Text = "Opening results…";
            // With no subscriber nothing opens, though the status still reads "Opening results…".
            SearchRequested?.Invoke(criteria);
        }

        private void Clear()
        {
            // Resets all eleven boxes and the match mode, returning the form to its state after
            // loading.
            foreach (var box in new[] { txtAnyText, txtApplicant, txtRespondent, txtCourt, txtJudge, txtAdvocate, txtCaseNumber, txtCitation, txtCaseType, txtYear, txtHeadNote })
                box.Clear();
            rdoAll.Checked = true;
            lblStatus.Text = "Ready. Fill in any of the fields to begin.";
            txtAnyText.Focus();
        }

        /// <summary>
        /// Math.Max pins the card to the top-left when the panel is smaller than the card. For
        /// example, a 700-wide panel gives (700 - 760) / 2 = -30, which becomes 0.
        /// </summary>
        private void LayoutCenter()
        {
            card.Location = new Point(
                Math.Max(0, (centerPanel.Width - card.Width) / 2),
                Math.Max(0, (centerPanel.Height - card.Height) / 2));
        }

        /// <summary>
        /// The box fills its table cell, with margins of 6 above and 12 on the right to separate it
        /// from the next label.
        /// </summary>
        private static TextBox CreateInput()
        {
            var box = UiTheme.CreateStyledTextBox();
            box.Dock = DockStyle.Fill;
            box.Margin = new Padding(0, 6, 12, 4);
            return box;
        }

        /// <summary>
        /// Each label fills its cell and is vertically centred against the box beside it.
        /// </summary>
        private static Label FieldLabel(string text) => new Label
        {
            Text = text, Dock = DockStyle.Fill, Font = new Font("Segoe UI", 9.5F, FontStyle.Bold),
            ForeColor = AppConstants.TextDark, TextAlign = ContentAlignment.MiddleLeft, BackColor = AppConstants.White
        };
    }
}
