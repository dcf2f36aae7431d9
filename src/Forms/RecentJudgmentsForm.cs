using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Talromex.Models;
using Talromex.Services;
using Talromex.Utilities;

namespace Talromex.Forms
{
    /// <summary>
    /// "Bookmarked Judgments" window.
    /// <para/>
    /// Shows the saved bookmarks, each resolved by its judgment id against the search index.
    /// <b>Import</b> merges a bookmark file into the store; <b>Export</b> saves the bookmarks
    /// to a file.
    /// </summary>
    public class RecentJudgmentsForm : BaseForm
    {
        /// <summary>Maximum number of bookmarked judgments shown in the grid.</summary>
        private const int MaxRecords = 200;
        private const string LoadFailedStatus = "Unable to load bookmarked judgements.";
        private readonly ILuceneSearchService _searchService;
        private readonly IBookmarkService _bookmarks;
        private readonly IExceptionLogger _logger;

        /// <summary>Bookmarked Applicant-name columns, in preference order (first non-blank wins).</summary>
        private static readonly string[] ApplicantFields =
        {
            "tblcase.applicant_name_raw",
            "tblcase.applicant_name",
        };

        /// <summary>Bookmarked Respondent-name columns, in preference order (first non-blank wins).</summary>
        private static readonly string[] RespondentFields =
        {
            "tblcase.respondent_name_raw",
            "tblcase.respondent_name",
        };

        /// <summary>Bookmarked Case-number columns, in preference order (first non-blank wins).</summary>
        private static readonly string[] CaseNumberFields =
        {
            "tblcase.case_number_raw",
            "tblcase.case_number",
        };

        /// <summary>Bookmarked Court columns, in preference order (first non-blank wins).</summary>
        private static readonly string[] CourtFields =
        {
            "tblcase.court_raw",
            "tblcase.court",
        };

        /// <summary>Bookmarked Case-date columns, in preference order (first non-blank wins).</summary>
        private static readonly string[] CaseDateFields =
        {
            "tblcase.case_date_raw",
            "tblcase.case_date",
        };

        /// <summary>
        /// Grid columns — header, weight (proportional width), and the field(s) to read the
        /// cell value from. An EMPTY field array is the sentinel for Applicant vs Respondent,
        /// which is assembled from <see cref="ApplicantFields"/> + <see cref="RespondentFields"/> directly.
        /// </summary>
        private static readonly (string Header, int Weight, string[] Fields)[] GridColumns =
        {
            ("Case Number", 150, CaseNumberFields),
            ("Applicant vs Respondent", 340, Array.Empty<string>()),
            ("Court", 180, CourtFields),
            ("Case Date", 120, CaseDateFields),
        };

        // ---------- Events ----------

        /// <summary>Raised when a bookmarked judgment row is chosen.</summary>
        public event Action<SearchHit>? JudgementSelected;

        // ---------- UI ----------
        private IContainer components = null!;

        private Panel headerPanel = null!;
        private Label lblHeading = null!;
        private Label lblSubHeading = null!;

        private Panel toolbar = null!;
        private Button btnExport = null!;
        private Button btnImport = null!;

        private DataGridView grid = null!;

        private Panel statusBar = null!;
        private Label lblStatus = null!;

        public RecentJudgmentsForm(ILuceneSearchService searchService, IBookmarkService bookmarks, IExceptionLogger logger)
        {
            _searchService = searchService;
            _bookmarks = bookmarks;
            _logger = logger;
            InitializeComponent();
            // Must run after InitializeComponent, which creates the grid.
            BuildColumns();
        }

        // ---------- Form events ----------

        private void RecentJudgmentsForm_Load(object? sender, EventArgs e)
        {
            // Without an index, no bookmarks are resolved and the grid stays empty.
            if (!_searchService.IndexExists)
            {
                lblStatus.Text = "Index not found at: " + AppConstants.LuceneIndexPath;
                return;
            }
            LoadBookmarks();
        }

        /// <summary>
        /// Resolves the stored bookmarks against the index and shows them; a bookmark whose
        /// judgment is no longer in the index simply doesn't appear.
        /// </summary>
        private void LoadBookmarks()
        {
            try
            {
                // Every lookup runs on the UI thread. The finally block resets the cursor even
                // when loading fails.
                UseWaitCursor = true;
                var bookmarks = _bookmarks.GetAll();
                var hits = new List<SearchHit>(bookmarks.Count);
                foreach (BookmarkedJudgment bookmark in bookmarks)
                {
                    // The cap counts resolved hits, not stored bookmarks, so bookmarks missing
                    // from the index do not use up any of the 200 slots.
                    if (hits.Count >= MaxRecords) break;
                    // A null result means the judgment is not in the index. The bookmark is
                    // skipped but stays in the store.
                    SearchHit? hit = _searchService.FindByJudgementId(bookmark.JudgementId);
                    if (hit is not null) hits.Add(hit);
                }
                PopulateGrid(hits);
                // This count is of rows shown, which can be lower than the number of stored
                // bookmarks.
                lblStatus.Text = hits.Count == 0
                    ? "No bookmarked judgements yet. Open a judgement and click Bookmark to add it here."
                    : $"Showing {hits.Count:N0} bookmarked judgement(s).  Double-click a row to open it.";
            }
            catch (Exception ex)
            {
                _logger.Log(ex, nameof(RecentJudgmentsForm));
                // The grid is not cleared here, so it may keep rows from an earlier load.
                lblStatus.Text = LoadFailedStatus;
            }
            finally
            {
                UseWaitCursor = false;
            }
        }

        #region Grid setup and population

        /// <summary>Builds the grid columns once (fills the available width, weighted proportionally).</summary>
        private void BuildColumns()
        {
            grid.Columns.Clear();
            // Only header and weight are used here. Fill weights are relative: 150 of the total
            // 790 gives Case Number about 19% of the width. Column order must match GridColumns,
            // because PopulateGrid fills cells by the same index.
            foreach ((string header, int weight, _) in GridColumns)
            {
                grid.Columns.Add(new DataGridViewTextBoxColumn
                {
                    HeaderText = header,
                    AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill,
                    FillWeight = weight,
                    SortMode = DataGridViewColumnSortMode.NotSortable,
                });
            }
        }

        /// <summary>
        /// Fills the grid from the already-retrieved hits. Deliberately does NOT raise the
        /// selection event — results only open on an explicit double-click or Enter.
        /// </summary>
        private void PopulateGrid(IReadOnlyList<SearchHit> hits)
        {
            // Layout is suspended so the grid re-lays out once rather than once per added row.
            grid.SuspendLayout();
            grid.Rows.Clear();
            foreach (SearchHit hit in hits)
            {
                var values = new object?[GridColumns.Length];
                for (int c = 0; c < GridColumns.Length; c++)
                {
                    // values[c] lands in grid column c, so GridColumns and the built columns must
                    // stay in the same order.
                    values[c] = CellValue(hit, GridColumns[c].Fields);
                }
                int rowIndex = grid.Rows.Add(values);
                // The hit is kept on the row so OpenSelected can raise it without querying the
                // index again.
                grid.Rows[rowIndex].Tag = hit;
            }
            // Clearing the selection stops the first row from looking chosen before the user picks
            // one.
            grid.ClearSelection();
            grid.ResumeLayout();
        }
        #endregion

        #region Button events

        /// <summary>
        /// Export Bookmarks... — writes the whole bookmark list to the chosen file
        /// (<see cref="IBookmarkService.Export(string)"/>).
        /// </summary>
        private void BtnExport_Click(object? sender, EventArgs e)
        {
            // This checks the store, not the grid. Bookmarks whose judgments are missing from the
            // index still count and are still exported.
            if (_bookmarks.GetAll().Count == 0)
            {
                MessageBox.Show("There are no bookmarks to export.", "Export Bookmarks",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            using var dialog = new SaveFileDialog
            {
                Title = "Export Bookmarks",
                Filter = "TALROMEX Bookmarks (*.bmk)|*.bmk|Text file (*.txt)|*.txt|All files (*.*)|*.*",
                FileName = $"talromex-bookmarks-{DateTime.Now:yyyyMMdd}.bmk",
            };
            if (dialog.ShowDialog(this) != DialogResult.OK) return;

            try
            {
                _bookmarks.Export(dialog.FileName);
                lblStatus.Text = "Bookmarks exported to " + dialog.FileName;
            }
            catch (Exception ex)
            {
                _logger.Log(ex, nameof(RecentJudgmentsForm));
                MessageBox.Show("Could not export bookmarks:\n\n" + ex.Message,
                    "Export Bookmarks", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Import Bookmarks... — merges a bookmark file into the local store and refreshes the grid.
        /// </summary>
        private void BtnImport_Click(object? sender, EventArgs e)
        {
            using var dialog = new OpenFileDialog
            {
                Title = "Import Bookmarks",
                Filter = "TALROMEX Bookmarks (*.bmk)|*.bmk|Text file (*.txt)|*.txt|All files (*.*)|*.*",
                CheckFileExists = true,
            };
            if (dialog.ShowDialog(this) != DialogResult.OK) return;

            try
            {
                int added = _bookmarks.Import(dialog.FileName);
                // The reload overwrites the status line, so the import message is set after it and
                // stays visible, unless the reload failed and its status says so.
                LoadBookmarks();
                if (lblStatus.Text != LoadFailedStatus)
                    lblStatus.Text = added == 0
                        ? "No new bookmarks were imported (already present or empty file)."
                        : $"Imported {added:N0} new bookmark(s).";
            }
            catch (Exception ex)
            {
                _logger.Log(ex, nameof(RecentJudgmentsForm));
                MessageBox.Show("Could not import bookmarks:\n\n" + ex.Message,
                    "Import Bookmarks", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
        #endregion

        #region Grid events

        private void Grid_CellDoubleClick(object? sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0) return; // header row
            OpenSelected();
        }

        private void Grid_KeyDown(object? sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                // Marks the key as handled so the grid's own Enter handling does not also act on
                // it.
                e.SuppressKeyPress = true;
                OpenSelected();
            }
        }

        /// <summary>Raises <see cref="JudgementSelected"/> for the row the user explicitly chose (double-click / Enter).</summary>
        private void OpenSelected()
        {
            // CurrentRow is null when the grid is empty; the Tag pattern covers that case too.
            if (grid.CurrentRow?.Tag is SearchHit hit)
            {
                JudgementSelected?.Invoke(hit);
            }
        }
        #endregion

        #region Cell-value helpers

        /// <summary>
        /// Cell text for a result: the first non-blank of <paramref name="fields"/>, or — for the
        /// Applicant vs Respondent column (empty <paramref name="fields"/>) — the parties line.
        /// </summary>
        private static string CellValue(SearchHit hit, string[] fields)
        {
            if (fields.Length == 0) return BuildParties(hit);

            string value = Pick(hit, fields);
            // Whether to format as a date is decided by a field name containing "case_date" in any
            // letter case.
            return fields.Any(f => f.IndexOf("case_date", StringComparison.OrdinalIgnoreCase) >= 0)
                ? FormatDate(value)
                : value;
        }

        /// <summary>
        /// "Applicant vs. Respondent" line for the results grid — each side resolved independently,
        /// showing only the side that is present when the other is missing.
        /// </summary>
        private static string BuildParties(SearchHit hit)
        {
            string applicant = Pick(hit, ApplicantFields);
            string respondent = Pick(hit, RespondentFields);

            // An applicant "A" with respondent "B" gives "A vs. B". If only one side is present,
            // it is shown alone with no "vs.".
            if (applicant.Length == 0 && respondent.Length == 0) return string.Empty;
            if (respondent.Length == 0) return applicant;
            if (applicant.Length == 0) return respondent;

            return $"{applicant} vs. {respondent}";
        }

        /// <summary>Formats a case date for the grid: "dd MMM yyyy" if it parses, else the raw value.</summary>
        private static string FormatDate(string value)
        {
            // Parsing and the month name both follow the current culture. A value that does not
            // parse is shown unchanged.
            return DateTime.TryParse(value, out DateTime d)
                ? d.ToString("dd MMM yyyy")
                : value;
        }

        /// <summary>
        /// First non-blank value from <paramref name="candidates"/> for a result — skips byte[]-guard
        /// and null/empty values, returns trimmed text or empty string if none found.
        /// </summary>
        private static string Pick(SearchHit hit, IEnumerable<string> candidates)
        {
            foreach (string candidate in candidates)
            {
                string value = hit.Get(candidate);
                // "System.Byte[]" is what a byte array's ToString yields; such a value is treated
                // as blank, like whitespace.
                if (!string.IsNullOrWhiteSpace(value) && value != "System.Byte[]")
                {
                    return value.Trim();
                }
            }
            return string.Empty;
        }
        #endregion

        #region Designer

        protected override void Dispose(bool disposing)
        {
            // The components container is disposed only on the disposing path, then the base
            // releases the controls.
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();

            SuspendLayout();

            // headerPanel
            headerPanel = new Panel
            {
                Dock = DockStyle.Top,
                Height = 64,
                BackColor = AppConstants.SidebarDark,
            };

            lblHeading = new Label
            {
                Text = "🔖  Bookmarked Judgments",
                Dock = DockStyle.Top,
                Height = 36,
                ForeColor = AppConstants.White,
                Font = new Font("Segoe UI", 15F, FontStyle.Bold),
                Padding = new Padding(18, 8, 0, 0),
            };

            lblSubHeading = new Label
            {
                Text = "Judgements you have bookmarked",
                Dock = DockStyle.Top,
                Height = 24,
                ForeColor = AppConstants.SidebarText,
                Font = new Font("Segoe UI", 8.5F),
                Padding = new Padding(20, 0, 0, 0),
            };

            headerPanel.Controls.Add(lblSubHeading);
            headerPanel.Controls.Add(lblHeading);

            // toolbar — Export + Import act on the same saved list the grid shows (no Find button)
            toolbar = new Panel
            {
                Dock = DockStyle.Top,
                Height = 50,
                BackColor = AppConstants.ContentBg,
                Padding = new Padding(12, 8, 12, 6),
            };

            var rightButtons = new FlowLayoutPanel
            {
                Dock = DockStyle.Right,
                FlowDirection = FlowDirection.LeftToRight,
                WrapContents = false,
                AutoSize = true,
                BackColor = AppConstants.ContentBg,
            };

            btnImport = UiTheme.CreateSecondaryButton("⬆  Import", 120);
            btnExport = UiTheme.CreateSecondaryButton("⬇  Export", 120);
            btnImport.Click += BtnImport_Click;
            btnExport.Click += BtnExport_Click;

            rightButtons.Controls.Add(btnExport);
            rightButtons.Controls.Add(btnImport);

            toolbar.Controls.Add(rightButtons);

            // grid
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
                Font = new Font("Segoe UI", 9F),
                Cursor = Cursors.Hand,
            };
            grid.ColumnHeadersDefaultCellStyle.BackColor = AppConstants.SidebarDark;
            grid.ColumnHeadersDefaultCellStyle.ForeColor = AppConstants.White;
            grid.ColumnHeadersDefaultCellStyle.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            grid.ColumnHeadersDefaultCellStyle.Padding = new Padding(6, 0, 4, 0);
            grid.DefaultCellStyle.BackColor = AppConstants.White;
            grid.DefaultCellStyle.SelectionBackColor = AppConstants.SidebarSelected;
            grid.DefaultCellStyle.SelectionForeColor = AppConstants.White;
            grid.DefaultCellStyle.Padding = new Padding(6, 2, 4, 2);
            grid.AlternatingRowsDefaultCellStyle.BackColor = Color.FromArgb(247, 249, 252);
            grid.RowTemplate.Height = 32;
            grid.CellDoubleClick += Grid_CellDoubleClick;
            grid.KeyDown += Grid_KeyDown;

            // Wrapping panel so the grid sits inside the content background with padding
            var gridHost = new Panel
            {
                Dock = DockStyle.Fill,
                BackColor = AppConstants.ContentBg,
                Padding = new Padding(12, 12, 12, 8),
            };
            gridHost.Controls.Add(grid);

            // statusBar
            statusBar = new Panel
            {
                Dock = DockStyle.Bottom,
                Height = 26,
                BackColor = AppConstants.SidebarDark,
            };

            lblStatus = new Label
            {
                Dock = DockStyle.Fill,
                Text = "Loading…",
                ForeColor = AppConstants.SidebarText,
                Font = new Font("Segoe UI", 8.5F),
                TextAlign = ContentAlignment.MiddleLeft,
                Padding = new Padding(12, 0, 0, 0),
            };
            statusBar.Controls.Add(lblStatus);

            // form
            Controls.Add(gridHost);        // Fill — added first as it fills remaining space
            Controls.Add(statusBar);       // Bottom
            Controls.Add(toolbar);         // Top (below header)
            Controls.Add(headerPanel);     // Top (top-most)

            AutoScaleMode = AutoScaleMode.Font;
            BackColor = AppConstants.ContentBg;
            Text = "Bookmarked Judgments  -  TALROMEX";
            StartPosition = FormStartPosition.CenterParent;
            MinimumSize = new Size(960, 600);
            Size = new Size(1180, 760);

            Load += RecentJudgmentsForm_Load;

            ResumeLayout(true);
        }
        #endregion
    }
}
