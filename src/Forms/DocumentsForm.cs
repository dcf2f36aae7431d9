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
        private static readonly (string Header, int Weight)[] GridColumns =
        {
            ("File Name", 200), ("Client", 150), ("Type", 110), ("Description", 220), ("Uploaded", 100)
        };

        private readonly ClientStore _clientStore;
        private readonly IExceptionLogger _logger;
        private readonly List<ClientDocumentItem> _all = new List<ClientDocumentItem>();
        private readonly TextBox txtSearch;
        private readonly Button btnOpen;
        private readonly DataGridView grid;
        private readonly Label lblStatus;

        public DocumentsForm(ClientStore clientStore, IExceptionLogger logger)
        {
            _clientStore = clientStore;
            _logger = logger;

            var headerPanel = new Panel { Dock = DockStyle.Top, Height = 64, BackColor = AppConstants.SidebarDark };
            headerPanel.Controls.Add(new Label
            {
                Text = "Documents attached to your clients, in one place.", Dock = DockStyle.Top, Height = 24,
                ForeColor = AppConstants.SidebarText, Font = new Font("Segoe UI", 8.5f), Padding = new Padding(20, 0, 0, 0)
            });
            headerPanel.Controls.Add(new Label
            {
                Text = "📁  Documents", Dock = DockStyle.Top, Height = 36, ForeColor = AppConstants.White,
                Font = new Font("Segoe UI", 15f, FontStyle.Bold), Padding = new Padding(18, 8, 0, 0)
            });

            var toolbarPanel = new Panel { Dock = DockStyle.Top, Height = 52, BackColor = AppConstants.ContentBg, Padding = new Padding(12, 4, 12, 8) };
            var searchBox = new Panel { Location = new Point(12, 8), Size = new Size(320, 34), BackColor = AppConstants.White, BorderStyle = BorderStyle.FixedSingle };
            txtSearch = new TextBox { Dock = DockStyle.Fill, BorderStyle = BorderStyle.None, Font = new Font("Segoe UI", 11f), BackColor = AppConstants.White };
            txtSearch.SetPlaceholder("Search file, client, type or description…");
            txtSearch.TextChanged += (_, _) => ApplyFilter();
            var searchTextHost = new Panel { Dock = DockStyle.Fill, Padding = new Padding(0, 6, 8, 0), BackColor = AppConstants.White };
            searchTextHost.Controls.Add(txtSearch);
            searchBox.Controls.Add(searchTextHost);
            searchBox.Controls.Add(new Label
            {
                Text = "🔍", Dock = DockStyle.Left, Width = 32, Font = new Font("Segoe UI Emoji", 10f),
                ForeColor = AppConstants.TextMuted, TextAlign = ContentAlignment.MiddleCenter, BackColor = AppConstants.White
            });
            btnOpen = UiTheme.CreatePrimaryButton("📂  Open", 110);
            btnOpen.Dock = DockStyle.Right;
            btnOpen.Enabled = false;
            btnOpen.Click += (_, _) => OpenSelectedDocument();
            toolbarPanel.Controls.Add(searchBox);
            toolbarPanel.Controls.Add(btnOpen);

            grid = new DataGridView
            {
                Dock = DockStyle.Fill, BackgroundColor = AppConstants.ContentBg, BorderStyle = BorderStyle.None,
                ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false, AllowUserToResizeRows = false,
                RowHeadersVisible = false, MultiSelect = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing,
                ColumnHeadersHeight = 32, EnableHeadersVisualStyles = false, GridColor = AppConstants.CardBorder,
                Font = new Font("Segoe UI", 9f)
            };
            grid.ColumnHeadersDefaultCellStyle.BackColor = AppConstants.SidebarDark;
            grid.ColumnHeadersDefaultCellStyle.ForeColor = AppConstants.White;
            grid.ColumnHeadersDefaultCellStyle.Font = new Font("Segoe UI", 9f, FontStyle.Bold);
            grid.DefaultCellStyle.BackColor = AppConstants.White;
            grid.DefaultCellStyle.SelectionBackColor = AppConstants.SidebarSelected;
            grid.DefaultCellStyle.SelectionForeColor = AppConstants.White;
            grid.DefaultCellStyle.Padding = new Padding(6, 2, 4, 2);
            grid.AlternatingRowsDefaultCellStyle.BackColor = Color.FromArgb(247, 249, 252);
            grid.RowTemplate.Height = 30;
            foreach (var (header, weight) in GridColumns)
            {
                grid.Columns.Add(new DataGridViewTextBoxColumn
                {
                    HeaderText = header, AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill, FillWeight = weight,
                    SortMode = DataGridViewColumnSortMode.NotSortable
                });
            }
            grid.SelectionChanged += (_, _) => btnOpen.Enabled = grid.CurrentRow?.Tag is ClientDocumentItem;
            grid.CellDoubleClick += (_, e) => { if (e.RowIndex >= 0) OpenSelectedDocument(); };
            var bodyPanel = new Panel { Dock = DockStyle.Fill, BackColor = AppConstants.ContentBg, Padding = new Padding(12, 4, 12, 4) };
            bodyPanel.Controls.Add(grid);

            var statusBar = new Panel { Dock = DockStyle.Bottom, Height = 26, BackColor = AppConstants.SidebarDark };
            lblStatus = new Label
            {
                Dock = DockStyle.Fill, Text = "Ready.", ForeColor = AppConstants.SidebarText, Font = new Font("Segoe UI", 8.5f),
                TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(12, 0, 0, 0)
            };
            statusBar.Controls.Add(lblStatus);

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
            var filtered = _all.Where(d => term.Length == 0 || Contains(d.FileName, term) || Contains(d.ClientName, term)
                || Contains(d.DocumentType, term) || Contains(d.Description, term)).ToList();

            grid.Rows.Clear();
            foreach (var doc in filtered)
            {
                var row = grid.Rows[grid.Rows.Add(doc.FileName, doc.ClientName, doc.DocumentType, doc.Description, doc.UploadedDate.ToString("dd MMM yyyy"))];
                row.Tag = doc;
            }
            grid.ClearSelection();
            btnOpen.Enabled = false;
            lblStatus.Text = filtered.Count == 0
                ? "No documents match the search."
                : $"Showing {filtered.Count:N0} of {_all.Count:N0} document(s).  Double-click a row to open it.";
        }

        private void OpenSelectedDocument()
        {
            if (grid.CurrentRow?.Tag is not ClientDocumentItem doc) return;

            if (!File.Exists(doc.StoredPath))
            {
                MessageBox.Show("The file no longer exists on disk.", "Documents", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            try
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(doc.StoredPath) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                _logger.Log(ex, nameof(DocumentsForm));
                MessageBox.Show("Unable to open the document.", "Documents", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private static bool Contains(string source, string term) => source.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0;
    }
}
