/*
 * A Windows Forms search window for reported citations. On load it checks that the citation index
 * exists, fills the journal box's autocomplete, wires live search and lists up to 200 recent
 * citations. Typing in any of the four filter boxes restarts a 350 ms timer whose tick runs the
 * search, while Enter and the Search button run it at once. Each grid row carries its record in
 * Tag and shows party names looked up by judgement id through a second search service. A selected
 * row with a judgement id can be opened by button, double-click or context menu, which raises
 * OpenJudgementRequested or falls back to a status message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows.Forms;
using Talromex.Services;
using Talromex.Utilities;
using Talromex.Models;

namespace Talromex.Forms
{
    public class CitationSearchForm : BaseForm
    {
        private readonly ICitationSearchService _citationService;
        private readonly ILuceneSearchService _searchService;
        private readonly IExceptionLogger _logger;
        /// <summary>
        /// Created only in SetupLiveSearch, which runs only when the index exists, so it stays null
        /// otherwise; hence the null checks and ?. calls elsewhere.
        /// </summary>
        private Timer _searchDebounce;
        /// <summary>
        /// True while Clear empties the boxes, so their four TextChanged events schedule no search
        /// before the recent list is reloaded.
        /// </summary>
        private bool _suppressLiveSearch;

        /// <summary>
        /// Raised with the selected record; with no subscriber, OpenSelectedJudgement writes a
        /// status message instead.
        /// </summary>
        public event Action<CitationRecord> OpenJudgementRequested;

        public CitationSearchForm(
            ICitationSearchService citationService,
            ILuceneSearchService searchService,
            IExceptionLogger logger)
        {
            _citationService = citationService;
            _searchService = searchService;
            _logger = logger;
            // Must precede BuildColumns, because the grid is created here.
            InitializeComponent();
            BuildColumns();
        }

        private void CitationSearchForm_Load(object sender, EventArgs e)
        {
            // With no index, inputs are disabled and live search is never wired, so the timer
            // stays null.
            if (!_citationService.IndexExists)
            {
                lblStatus.Text = "Citation index not found at: " + AppConstants.CitationIndexPath;
                SetInputsEnabled(false);
                return;
            }

            LoadJournalSuggestions();
            SetupLiveSearch();

            try
            {
                // Unfiltered start view capped at 200 records; the status line formats the count
                // with thousands separators.
                var recent = _citationService.GetRecent(200);
                PopulateGrid(recent);
                lblStatus.Text = recent.Count == 0
                    ? "No citations available in the index."
                    : string.Format("Showing {0:N0} most recent citation(s). Use the filters above to search.", recent.Count);
            }
            catch (Exception ex)
            {
                _logger.Log(ex, "CitationSearchForm");
                lblStatus.Text = "Unable to load citations.";
            }
        }

        private void LoadJournalSuggestions()
        {
            try
            {
                var journals = _citationService.GetJournalSuggestions();
                // An empty list leaves the journal box with no autocomplete at all.
                if (journals.Count == 0) return;

                var source = new AutoCompleteStringCollection();
                source.AddRange(journals.ToArray());
                txtJournal.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
                txtJournal.AutoCompleteSource = AutoCompleteSource.CustomSource;
                txtJournal.AutoCompleteCustomSource = source;
            }
            catch (Exception ex)
            {
                _logger.Log(ex, "CitationSearchForm");
            }
        }

        private void SetupLiveSearch()
        {
            // Owned by components, so the form's Dispose also disposes it. Typing "Bom" with 100
            // ms between keys restarts it twice, and the search runs once, 350 ms after the last
            // key.
            _searchDebounce = new Timer(components) { Interval = 350 };
            _searchDebounce.Tick += (_, _) =>
            {
                // Stopping first makes each pause in typing give a single search rather than one
                // every 350 ms.
                _searchDebounce.Stop();
                RunSearch();
            };

            txtJournal.TextChanged += Filter_TextChanged;
            txtYear.TextChanged += Filter_TextChanged;
            txtVolume.TextChanged += Filter_TextChanged;
            txtPage.TextChanged += Filter_TextChanged;
        }

        private void Filter_TextChanged(object sender, EventArgs e)
        {
            if (_suppressLiveSearch || _searchDebounce == null) return;
            // Stop followed by Start restarts the full interval instead of keeping the earlier
            // countdown.
            _searchDebounce.Stop();
            _searchDebounce.Start();
        }

        private void SetInputsEnabled(bool enabled)
        {
            txtJournal.Enabled = enabled;
            txtYear.Enabled = enabled;
            txtVolume.Enabled = enabled;
            txtPage.Enabled = enabled;
            btnSearch.Enabled = enabled;
            btnClear.Enabled = enabled;
        }

        // --- Grid ----------------------------------------------------------------

        private static readonly (string Header, int Weight)[] GridColumns =
        {
            ("Appellant vs Respondent", 300),
            ("Citation", 210),
            ("Abbreviation", 110),
            ("Journal", 240),
            ("Year", 70),
            ("Volume", 80),
            ("Page", 70)
        };

        // Known metadata field names, ordered most-preferred first.
        private static readonly string[] ApplicantFields = { "tblcase.applicant_name_raw", "tblcase.applicant_name" };
        /// <summary>
        /// Pick tries these in order, so the raw name wins when present and non-blank.
        /// </summary>
        private static readonly string[] RespondentFields = { "tblcase.respondent_name_raw", "tblcase.respondent_name" };

        private void BuildColumns()
        {
            grid.Columns.Clear();
            foreach (var (header, weight) in GridColumns)
            {
                // Fill weights are proportional: all seven sum to 1080, so Year gets 70/1080,
                // about 6.5% of the width.
                grid.Columns.Add(new DataGridViewTextBoxColumn
                {
                    HeaderText = header,
                    AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill,
                    FillWeight = weight,
                    SortMode = DataGridViewColumnSortMode.NotSortable
                });
            }
        }

        // --- Events --------------------------------------------------------------

        private void Filter_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                // Keeps the Enter key from being passed on to the textbox once it has triggered
                // the search.
                e.SuppressKeyPress = true;
                RunSearch();
            }
        }

        private void BtnSearch_Click(object sender, EventArgs e) => RunSearch();

        private void BtnClear_Click(object sender, EventArgs e)
        {
            _suppressLiveSearch = true;
            _searchDebounce?.Stop();

            txtJournal.Clear();
            txtYear.Clear();
            txtVolume.Clear();
            txtPage.Clear();

            // Reset before the reload so later typing triggers live search again.
            _suppressLiveSearch = false;

            try
            {
                var recent = _citationService.GetRecent(200);
                PopulateGrid(recent);
                lblStatus.Text = string.Format("Filters cleared. Showing {0:N0} recent citation(s).", recent.Count);
            }
            catch (Exception ex)
            {
                _logger.Log(ex, "CitationSearchForm");
            }

            txtJournal.Focus();
        }

        private void RunSearch()
        {
            if (!_citationService.IndexExists) return;
            // Cancels a pending tick so Enter or the button is not followed by a second identical
            // search.
            _searchDebounce?.Stop();

            var journal = txtJournal.Text.Trim();
            var year = txtYear.Text.Trim();
            var volume = txtVolume.Text.Trim();
            var page = txtPage.Text.Trim();

            try
            {
                UseWaitCursor = true;
                btnSearch.Enabled = false;
                lblStatus.Text = "Searching\u2026";
                // Lets the wait cursor, disabled button and status text repaint before the
                // blocking search call.
                Application.DoEvents();

                // Results are capped at 500 rows.
                var results = _citationService.Search(journal, year, volume, page, 500);
                PopulateGrid(results);
                lblStatus.Text = results.Count == 0
                    ? "No citations match the current filters."
                    : string.Format("Showing {0:N0} citation(s).", results.Count);
            }
            catch (Exception ex)
            {
                _logger.Log(ex, "CitationSearchForm");
                lblStatus.Text = "Search failed.";
                MessageBox.Show(ex.Message, "Citation Search", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                // Runs on success and failure alike, so the button and cursor are always restored.
                btnSearch.Enabled = true;
                UseWaitCursor = false;
            }
        }

        private void PopulateGrid(IReadOnlyList<CitationRecord> records)
        {
            grid.SuspendLayout();
            grid.Rows.Clear();

            foreach (var rec in records)
            {
                // One search-service lookup per row, so a full page of 500 results means 500
                // lookups.
                var party = GetParties(rec);
                var idx = grid.Rows.Add(party, rec.Reference, rec.Abbreviation, rec.JournalName,
                    rec.Year, rec.Volume, rec.Page);
                // GetSelectedCitation reads the record back from Tag.
                grid.Rows[idx].Tag = rec;
            }

            grid.ClearSelection();
            grid.ResumeLayout();
            // Rows were replaced and the selection cleared, so the Open button state is
            // recomputed.
            UpdateOpenButton();
        }

        /// <summary>Resolves the Appellant vs Respondent names for a citation via its matched judgement.</summary>
        private string GetParties(CitationRecord record)
        {
            // Without a judgement id there is no judgement to read names from, so the cell is left
            // blank.
            if (string.IsNullOrWhiteSpace(record.JudgementId)) return string.Empty;

            try
            {
                var hit = _searchService.FindByJudgementId(record.JudgementId);
                if (hit == null) return string.Empty;

                string applicant = Pick(hit, ApplicantFields);
                string respondent = Pick(hit, RespondentFields);

                // Applicant "A Ltd" and respondent "B" give "A Ltd vs. B"; with a blank respondent
                // only "A Ltd" is shown; with both blank the empty string is returned.
                if (applicant.Length > 0 && respondent.Length > 0) return applicant + " vs. " + respondent;
                if (applicant.Length > 0) return applicant;
                return respondent;
            }
            catch (Exception ex)
            {
                _logger.Log(ex, "CitationSearchForm");
                return string.Empty;
            }
        }

        private static string Pick(SearchHit hit, IEnumerable<string> fields)
        {
            foreach (var field in fields)
            {
                var value = hit.Get(field);
                // "System.Byte[]" is the text a byte array gives from ToString, so such a value is
                // skipped and the next field is tried.
                if (!string.IsNullOrWhiteSpace(value) && value != "System.Byte[]")
                    return value.Trim();
            }
            return string.Empty;
        }

        private CitationRecord GetSelectedCitation()
        {
            // CurrentRow is null when the grid is empty; a row without a record in Tag also gives
            // null.
            return grid.CurrentRow?.Tag as CitationRecord;
        }

        private void Grid_SelectionChanged(object sender, EventArgs e) => UpdateOpenButton();

        private void UpdateOpenButton()
        {
            var rec = GetSelectedCitation();
            // Enabled only when the current row has a record with a non-blank judgement id.
            btnOpen.Enabled = rec != null && !string.IsNullOrWhiteSpace(rec.JudgementId);
        }

        private void Grid_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // A double-click on the header row reports index -1 and is ignored.
            if (e.RowIndex < 0) return;
            OpenSelectedJudgement();
        }

        private void Grid_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            // Right-click moves the selection to the row under the pointer, so the context menu
            // acts on that row.
            if (e.Button == MouseButtons.Right && e.RowIndex >= 0)
            {
                grid.ClearSelection();
                grid.Rows[e.RowIndex].Selected = true;
                // Setting CurrentCell matters because GetSelectedCitation reads CurrentRow, not
                // the selected rows.
                grid.CurrentCell = grid.Rows[e.RowIndex].Cells[e.ColumnIndex];
            }
        }

        private void GridMenu_Opening(object sender, CancelEventArgs e)
        {
            var rec = GetSelectedCitation();
            // The menu does not open at all when there is nothing to open.
            if (rec == null || string.IsNullOrWhiteSpace(rec.JudgementId))
                e.Cancel = true;
        }

        private void BtnOpen_Click(object sender, EventArgs e) => OpenSelectedJudgement();

        private void OpenSelectedJudgement()
        {
            var rec = GetSelectedCitation();
            if (rec == null || string.IsNullOrWhiteSpace(rec.JudgementId)) return;

            // Handlers receive the whole record, not only its judgement id.
            if (OpenJudgementRequested != null)
            {
                OpenJudgementRequested(rec);
            }
            else
            {
                lblStatus.Text = "Citation " + rec.Reference + " is linked to judgement " + rec.JudgementId + ".";
            }
        }

        // --- Controls ------------------------------------------------------------

        private IContainer components = null;

        /// <summary>
        /// Shares BtnOpen_Click with the toolbar button, so both paths go through
        /// OpenSelectedJudgement.
        /// </summary>
        private ToolStripMenuItem menuOpen = null;

        protected override void Dispose(bool disposing)
        {
            // components owns the debounce timer and the context menu, so both are released here.
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.SuspendLayout();

            // ---- Header ----
            headerPanel = new Panel
            {
                Dock = DockStyle.Top,
                Height = 64,
                BackColor = AppConstants.SidebarDark
            };

            lblHeading = new Label
            {
                Text = "❝  Citation Search",
                Dock = DockStyle.Top,
                Height = 36,
                ForeColor = AppConstants.White,
                Font = new System.Drawing.Font("Segoe UI", 15, System.Drawing.FontStyle.Bold),
                Padding = new Padding(18, 8, 0, 0)
            };

            lblSubHeading = new Label
            {
                Text = "Find a reported judgement by journal, year, volume or page.",
                Dock = DockStyle.Top,
                Height = 24,
                ForeColor = AppConstants.SidebarText,
                Font = new System.Drawing.Font("Segoe UI", 8.5f),
                Padding = new Padding(20, 0, 0, 0)
            };

            headerPanel.Controls.Add(lblSubHeading);
            headerPanel.Controls.Add(lblHeading);

            // ---- Filter toolbar ----
            toolbarPanel = new Panel
            {
                Dock = DockStyle.Top,
                Height = 56,
                BackColor = AppConstants.ContentBg,
                Padding = new Padding(12, 6, 12, 10)
            };

            searchBox = new Panel
            {
                Location = new System.Drawing.Point(12, 10),
                Size = new System.Drawing.Size(320, 34),
                BackColor = AppConstants.White,
                BorderStyle = BorderStyle.FixedSingle,
                Anchor = AnchorStyles.Top | AnchorStyles.Left
            };

            lblSearchIcon = new Label
            {
                Text = "🔍",
                Dock = DockStyle.Left,
                Width = 32,
                Font = new System.Drawing.Font("Segoe UI Emoji", 10),
                ForeColor = AppConstants.TextMuted,
                TextAlign = System.Drawing.ContentAlignment.MiddleCenter,
                BackColor = AppConstants.White
            };

            txtJournal = new TextBox
            {
                Dock = DockStyle.Fill,
                BorderStyle = BorderStyle.None,
                Font = new System.Drawing.Font("Segoe UI", 11),
                BackColor = AppConstants.White
            };
            WinFormsCompat.SetPlaceholder(txtJournal, "Journal / abbreviation (e.g. Bom CJ)\u2026", true);
            txtJournal.KeyDown += Filter_KeyDown;

            // Inset panel gives the textbox vertical breathing room inside the search box.
            var journalInset = new Panel
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(0, 6, 8, 0),
                BackColor = AppConstants.White
            };
            journalInset.Controls.Add(txtJournal);

            searchBox.Controls.Add(journalInset);
            searchBox.Controls.Add(lblSearchIcon);

            txtYear = MakeFilterBox("Year", 340);
            txtVolume = MakeFilterBox("Vol.", 432);
            txtPage = MakeFilterBox("Page", 514);

            // Button cluster sits in a left-aligned flow right after the filter boxes.
            var buttonFlow = new FlowLayoutPanel
            {
                Location = new System.Drawing.Point(606, 8),
                FlowDirection = FlowDirection.LeftToRight,
                WrapContents = false,
                AutoSize = true,
                BackColor = AppConstants.ContentBg,
                Padding = new Padding(0),
                Anchor = AnchorStyles.Top | AnchorStyles.Left
            };

            btnSearch = UiTheme.CreatePrimaryButton("🔍  Search", 120);
            btnSearch.Click += BtnSearch_Click;

            // Opens the judgement linked to the currently selected grid row.
            btnOpen = UiTheme.CreateSecondaryButton("📄  Open Judgement", 160);
            btnOpen.BackColor = AppConstants.AccentTeal;
            btnOpen.Enabled = false;
            btnOpen.Click += BtnOpen_Click;

            btnClear = UiTheme.CreateSecondaryButton("Clear", 90);
            btnClear.Click += BtnClear_Click;

            buttonFlow.Controls.Add(btnSearch);
            buttonFlow.Controls.Add(btnOpen);
            buttonFlow.Controls.Add(btnClear);

            toolbarPanel.Controls.Add(searchBox);
            toolbarPanel.Controls.Add(txtYear);
            toolbarPanel.Controls.Add(txtVolume);
            toolbarPanel.Controls.Add(txtPage);
            toolbarPanel.Controls.Add(buttonFlow);

            // ---- Grid ----
            grid = new DataGridView
            {
                Dock = DockStyle.Fill,
                BackgroundColor = AppConstants.ContentBg,
                BorderStyle = BorderStyle.None,
                ReadOnly = true,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                AllowUserToResizeRows = false,
                RowHeadersVisible = false,
                MultiSelect = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing,
                ColumnHeadersHeight = 34,
                EnableHeadersVisualStyles = false,
                GridColor = AppConstants.CardBorder,
                Font = new System.Drawing.Font("Segoe UI", 9)
            };

            grid.ColumnHeadersDefaultCellStyle.BackColor = AppConstants.SidebarDark;
            grid.ColumnHeadersDefaultCellStyle.ForeColor = AppConstants.White;
            grid.ColumnHeadersDefaultCellStyle.Font = new System.Drawing.Font("Segoe UI", 9, System.Drawing.FontStyle.Bold);
            grid.ColumnHeadersDefaultCellStyle.Padding = new Padding(6, 0, 4, 0);
            grid.DefaultCellStyle.BackColor = AppConstants.White;
            grid.DefaultCellStyle.SelectionBackColor = AppConstants.SidebarSelected;
            grid.DefaultCellStyle.SelectionForeColor = AppConstants.White;
            grid.DefaultCellStyle.Padding = new Padding(6, 2, 4, 2);
            grid.AlternatingRowsDefaultCellStyle.BackColor = System.Drawing.Color.FromArgb(0xF7, 0xF9, 0xFC);
            grid.RowTemplate.Height = 30;

            // Context menu mirrors the toolbar's Open Judgement button.
            gridMenu = new ContextMenuStrip(components);
            menuOpen = new ToolStripMenuItem("📄  Open Judgement");
            menuOpen.Click += BtnOpen_Click;
            gridMenu.Items.Add(menuOpen);
            gridMenu.Opening += GridMenu_Opening;

            grid.ContextMenuStrip = gridMenu;
            grid.SelectionChanged += Grid_SelectionChanged;
            grid.CellDoubleClick += Grid_CellDoubleClick;
            grid.CellMouseDown += Grid_CellMouseDown;

            // Padding panel between the toolbar and the grid.
            var gridInset = new Panel
            {
                Dock = DockStyle.Fill,
                BackColor = AppConstants.ContentBg,
                Padding = new Padding(12, 0, 12, 8)
            };
            gridInset.Controls.Add(grid);

            // ---- Status bar ----
            statusBar = new Panel
            {
                Dock = DockStyle.Bottom,
                Height = 26,
                BackColor = AppConstants.SidebarDark
            };

            lblStatus = new Label
            {
                Dock = DockStyle.Fill,
                Text = "Ready.",
                ForeColor = AppConstants.SidebarText,
                Font = new System.Drawing.Font("Segoe UI", 8.5f),
                TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
                Padding = new Padding(12, 0, 0, 0)
            };

            statusBar.Controls.Add(lblStatus);

            // Dock ordering: fill first, then top panels in reverse visual order.
            this.Controls.Add(gridInset);
            this.Controls.Add(toolbarPanel);
            this.Controls.Add(statusBar);
            this.Controls.Add(headerPanel);

            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = AppConstants.ContentBg;
            this.Text = "Citation Search  -  TALROMEX";
            this.StartPosition = FormStartPosition.CenterParent;
            this.MinimumSize = new System.Drawing.Size(960, 600);
            this.Size = new System.Drawing.Size(1180, 760);
            this.Load += CitationSearchForm_Load;

            this.ResumeLayout(true);
        }

        private TextBox MakeFilterBox(string placeholder, int x)
        {
            // Each filter box is 80 pixels wide at the given x: Year at 340 ends at 420, leaving a
            // 12-pixel gap before Vol. at 432.
            var tb = new TextBox
            {
                Location = new System.Drawing.Point(x, 10),
                Size = new System.Drawing.Size(80, 34),
                BorderStyle = BorderStyle.FixedSingle,
                Font = new System.Drawing.Font("Segoe UI", 11),
                BackColor = AppConstants.White,
                Anchor = AnchorStyles.Top | AnchorStyles.Left
            };
            WinFormsCompat.SetPlaceholder(tb, placeholder, true);
            // Every filter box shares the Enter handler with the journal box.
            tb.KeyDown += Filter_KeyDown;
            return tb;
        }

        // Fields
        private Label lblHeading;
        private Label lblSubHeading;
        private Panel headerPanel;
        private Panel toolbarPanel;
        private Panel searchBox;
        private Label lblSearchIcon;
        /// <summary>
        /// Placed inside an inset panel within searchBox rather than directly on the toolbar.
        /// </summary>
        private TextBox txtJournal;
        private TextBox txtYear;
        private TextBox txtVolume;
        private TextBox txtPage;
        private Button btnSearch;
        private Button btnClear;
        private Button btnOpen;
        private DataGridView grid;
        private ContextMenuStrip gridMenu;
        private Panel statusBar;
        private Label lblStatus;
    }
}
