/*
 * Loads every client's documents into _all once, when the form loads. ApplyFilter then rebuilds
 * the grid from that list on each keystroke, using a case-insensitive substring match on file
 * name, client, type and description. Each row's Tag holds its ClientDocumentItem, which the Open
 * button and a double-click read to find the stored path. Open is enabled only while the current
 * row carries a document, and every rebuild clears the selection and disables it again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Talromex.Models;
using Talromex.Services;
using Talromex.Utilities;

namespace Talromex.Forms
{
    /// <summary>
    /// Every client's documents in one searchable list; the selected one opens with the program
    /// the system associates with it.
    /// </summary>
    public sealed class DocumentsForm : BaseForm
    {
        /// <summary>
        /// The cell values added in ApplyFilter follow this column order.
        /// </summary>
        private static readonly (string Header, int Weight)[] GridColumns =
        {
            ("File Name", 200), ("Client", 150), ("Type", 110), ("Description", 220), ("Uploaded", 100)
        };

        private readonly ClientStore _clientStore;
        private readonly IExceptionLogger _logger;
        /// <summary>
        /// The full, unfiltered list. Filtering only narrows it and never reloads from the store.
        /// </summary>
        private readonly List<ClientDocumentItem> _all = new List<ClientDocumentItem>();
        private readonly TextBox txtSearch;
        private readonly Button btnOpen;
        private readonly DataGridView grid;
        private readonly Label lblStatus;

        public DocumentsForm(ClientStore clientStore, IExceptionLogger logger)
        {
            _clientStore = clientStore;
            _logger = logger;

            var headerPanel = UiTheme.CreateScreenHeader("📁  Documents", "Documents attached to your clients, in one place.");

            var toolbarPanel = new Panel { Dock = DockStyle.Top, Height = 52, BackColor = AppConstants.ContentBg, Padding = new Padding(12, 4, 12, 8) };
            var searchBox = UiTheme.CreateSearchBox("Search file, client, type or description…", 320, out txtSearch);
            txtSearch.TextChanged += (_, _) => ApplyFilter();
            btnOpen = UiTheme.CreatePrimaryButton("📂  Open", 110);
            btnOpen.Dock = DockStyle.Right;
            btnOpen.Enabled = false;
            btnOpen.Click += (_, _) => OpenSelectedDocument();
            toolbarPanel.Controls.Add(searchBox);
            toolbarPanel.Controls.Add(btnOpen);

            grid = UiTheme.CreateListGrid(GridColumns);
            // Header rows and empty selections carry no document, so Open stays disabled for them.
            grid.SelectionChanged += (_, _) => btnOpen.Enabled = grid.CurrentRow?.Tag is ClientDocumentItem;
            // RowIndex -1 is the header row, so double-clicking a header opens nothing.
            grid.CellDoubleClick += (_, e) => { if (e.RowIndex >= 0) OpenSelectedDocument(); };
            var bodyPanel = new Panel { Dock = DockStyle.Fill, BackColor = AppConstants.ContentBg, Padding = new Padding(12, 4, 12, 4) };
            bodyPanel.Controls.Add(grid);

            var statusBar = UiTheme.CreateStatusBar(out lblStatus);

            Controls.Add(bodyPanel);
            Controls.Add(toolbarPanel);
            Controls.Add(statusBar);
            Controls.Add(headerPanel);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = AppConstants.ContentBg;
            Text = "Documents  -  TALROMEX";
            StartPosition = FormStartPosition.CenterParent;
            MinimumSize = new Size(900, 560);
            Size = new Size(1180, 760);
            Load += (_, _) => LoadDocuments();
        }

        private void LoadDocuments()
        {
            // Cleared first, so a failed load leaves no stale entries in the list.
            _all.Clear();
            try { _all.AddRange(_clientStore.GetAllDocuments()); }
            catch (Exception ex)
            {
                _logger.Log(ex, nameof(DocumentsForm));
                lblStatus.Text = "Unable to load documents.";
                return;
            }
            ApplyFilter();
        }

        private void ApplyFilter()
        {
            var term = txtSearch.Text.Trim();
            // An empty term keeps every document.
            var filtered = _all.Where(d => term.Length == 0 || Contains(d.FileName, term) || Contains(d.ClientName, term)
                || Contains(d.DocumentType, term) || Contains(d.Description, term)).ToList();

            grid.Rows.Clear();
            foreach (var doc in filtered)
            {
                // Rows.Add returns the new row's index, which is used to reach the row and tag it
                // with its document.
                var row = grid.Rows[grid.Rows.Add(doc.FileName, doc.ClientName, doc.DocumentType, doc.Description, doc.UploadedDate.ToString("dd MMM yyyy"))];
                row.Tag = doc;
            }
            // Each rebuild starts with nothing chosen, so Open waits for the user to pick a row.
            grid.ClearSelection();
            btnOpen.Enabled = false;
            lblStatus.Text = filtered.Count == 0
                ? "No documents match the search."
                : $"Showing {filtered.Count:N0} of {_all.Count:N0} document(s).  Double-click a row to open it.";
        }

        private void OpenSelectedDocument()
        {
            // Returns quietly when there is no current row or its Tag is not a document.
            if (grid.CurrentRow?.Tag is not ClientDocumentItem doc) return;

            // Checked first, so a missing file gives a specific message instead of a generic open
            // failure.
            if (!File.Exists(doc.StoredPath))
            {
                MessageBox.Show("The file no longer exists on disk.", "Documents", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            try
            {
                // UseShellExecute must be true for .NET to open a document with its associated
                // program rather than try to run it as an executable.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(doc.StoredPath) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                _logger.Log(ex, nameof(DocumentsForm));
                MessageBox.Show("Unable to open the document.", "Documents", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Ordinal, case-insensitive substring test: "Agreement.PDF" matches the term "pdf".
        /// </summary>
        private static bool Contains(string source, string term) => source.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0;
    }
}
