/*
 * Runs a list-and-editor screen over one record type, with the subclass supplying the data and
 * field hooks. LoadRecords fills _all from LoadAll, and ApplyFilter rebuilds the grid from _all
 * through Matches, Cells and StyleRow on every search or filter change. Picking a row shows it in
 * the editor and makes it Current. Save builds an item with BuildFromEditor and inserts it when
 * Current is null, otherwise updates it, then reloads and reselects it by SameRecord. Delete asks
 * first, then clears the editor and reloads. The _loading flag hides selection changes the code
 * makes itself from the row-picking handler.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Talromex.Services;
using Talromex.Utilities;

namespace Talromex.Forms
{
    /// <summary>
    /// The layout and flow of TasksForm for a screen over one repository: a header, a toolbar with
    /// a search box, a filter and New, Save and Delete, the list on the left and an editor with a
    /// body text on the right. A subclass supplies the columns, the fields and the repository calls.
    /// </summary>
    public abstract class RecordListForm<T> : BaseForm where T : class
    {
        /// <summary>
        /// _noun is the singular: lower-cased in messages and unchanged on the New button. _plural
        /// fills the search prompt and the status texts.
        /// </summary>
        private readonly string _noun;
        private readonly string _plural;
        /// <summary>
        /// The full, unfiltered set from the last load. The grid shows only the part that passes
        /// Matches.
        /// </summary>
        private readonly List<T> _all = new List<T>();
        /// <summary>
        /// The row AddEditorRow fills next; it counts up from 0.
        /// </summary>
        private int _editorRow;
        /// <summary>
        /// True while code clears, adds or selects grid rows, so Grid_SelectionChanged does not
        /// reload the editor for those changes.
        /// </summary>
        private bool _loading;

        protected readonly IExceptionLogger Logger;
        protected readonly TextBox txtSearch;
        protected readonly ComboBox cboFilter;
        protected readonly DataGridView grid;
        protected readonly TableLayoutPanel editorFields;
        protected readonly RichTextBox rtbBody;
        protected readonly Label lblStatus;
        protected readonly Button btnNew;
        protected readonly Button btnSave;
        protected readonly Button btnDelete;

        /// <summary>The record in the editor; null while a new one is being entered.</summary>
        protected T? Current { get; private set; }

        /// <summary>
        /// The base constructor runs before the subclass constructor body, so editorFields already
        /// exists when a subclass calls AddEditorRow. filters needs at least one entry, because
        /// index 0 is selected.
        /// </summary>
        protected RecordListForm(IExceptionLogger logger, string glyph, string title, string subheading, string noun, string plural,
            (string Header, int Weight)[] columns, IEnumerable<string> filters, string bodyCaption)
        {
            Logger = logger;
            _noun = noun;
            _plural = plural;

            var headerPanel = UiTheme.CreateScreenHeader(glyph + "  " + title, subheading);

            var toolbarPanel = new Panel { Dock = DockStyle.Top, Height = 52, BackColor = AppConstants.ContentBg, Padding = new Padding(12, 4, 12, 8) };
            var searchBox = UiTheme.CreateSearchBox("Search " + plural + "…", 280, out txtSearch);
            // Every keystroke re-filters the list held in memory; nothing is read again from the
            // repository.
            txtSearch.TextChanged += (_, _) => ApplyFilter();
            cboFilter = new ComboBox
            {
                Location = new Point(304, 8), Size = new Size(170, 34), DropDownStyle = ComboBoxStyle.DropDownList,
                FlatStyle = FlatStyle.Flat, Font = new Font("Segoe UI", 10f)
            };
            // AddRange takes object[], hence the Cast.
            cboFilter.Items.AddRange(filters.Cast<object>().ToArray());
            cboFilter.SelectedIndex = 0;
            cboFilter.SelectedIndexChanged += (_, _) => ApplyFilter();

            var actionPanel = new FlowLayoutPanel
            {
                Dock = DockStyle.Right, FlowDirection = FlowDirection.RightToLeft, WrapContents = false, AutoSize = true,
                BackColor = AppConstants.ContentBg, Padding = new Padding(0, 2, 0, 0)
            };
            // The action panel flows right to left, so the first-added Delete sits at the right
            // edge. The buttons read New, Save, Delete from left to right.
            btnDelete = UiTheme.CreateSecondaryButton("🗑  Delete", 100);
            btnDelete.BackColor = AppConstants.AccentRed;
            // Delete stays disabled until a record is in the editor; ShowInEditor and Save switch
            // it on.
            btnDelete.Enabled = false;
            btnDelete.Click += BtnDelete_Click;
            btnSave = UiTheme.CreatePrimaryButton("💾  Save", 100);
            btnSave.Click += BtnSave_Click;
            btnNew = UiTheme.CreateSecondaryButton("➕  New " + noun, 140);
            btnNew.Click += BtnNew_Click;
            actionPanel.Controls.Add(btnDelete);
            actionPanel.Controls.Add(btnSave);
            actionPanel.Controls.Add(btnNew);
            toolbarPanel.Controls.Add(searchBox);
            toolbarPanel.Controls.Add(cboFilter);
            toolbarPanel.Controls.Add(actionPanel);

            grid = UiTheme.CreateListGrid(columns);
            grid.Dock = DockStyle.Left;
            grid.Width = 400;
            grid.SelectionChanged += Grid_SelectionChanged;

            editorFields = new TableLayoutPanel
            {
                Dock = DockStyle.Top, AutoSize = true, ColumnCount = 4, BackColor = AppConstants.White, Padding = new Padding(12, 10, 12, 6)
            };
            // Four columns: a 95-pixel label, a field taking half of the remaining width, then the
            // same pair again.
            editorFields.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 95F));
            editorFields.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            editorFields.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 95F));
            editorFields.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            rtbBody = new RichTextBox
            {
                Dock = DockStyle.Fill, BorderStyle = BorderStyle.FixedSingle, BackColor = AppConstants.White,
                Font = new Font("Segoe UI", 10.5f), AcceptsTab = true, HideSelection = false
            };
            var editorPanel = new Panel { Dock = DockStyle.Fill, BackColor = AppConstants.ContentBg, Padding = new Padding(12, 8, 12, 8) };
            // The last-added control docks first. editorFields takes the top, the caption sits
            // below it, and the body text fills the rest.
            editorPanel.Controls.Add(rtbBody);
            editorPanel.Controls.Add(new Label
            {
                Text = bodyCaption, Dock = DockStyle.Top, Height = 28, Font = new Font("Segoe UI Semibold", 9.5f, FontStyle.Bold),
                ForeColor = AppConstants.TextDark, TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(2, 6, 0, 0)
            });
            editorPanel.Controls.Add(editorFields);

            var bodyPanel = new Panel { Dock = DockStyle.Fill, BackColor = AppConstants.ContentBg, Padding = new Padding(12, 4, 12, 4) };
            bodyPanel.Controls.Add(editorPanel);
            // The grid, added last, docks left first, and the splitter sits beside it. MinSize
            // keeps the grid at least 280 pixels wide, and MinExtra keeps 360 for the editor.
            bodyPanel.Controls.Add(new Splitter { Dock = DockStyle.Left, Width = 6, BackColor = AppConstants.ContentBg, MinExtra = 360, MinSize = 280 });
            bodyPanel.Controls.Add(grid);

            var statusBar = UiTheme.CreateStatusBar(out lblStatus);

            // The header is added last, so it docks above the toolbar, and bodyPanel fills what
            // remains.
            Controls.Add(bodyPanel);
            Controls.Add(toolbarPanel);
            Controls.Add(statusBar);
            Controls.Add(headerPanel);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = AppConstants.ContentBg;
            Text = title + "  -  TALROMEX";
            StartPosition = FormStartPosition.CenterParent;
            MinimumSize = new Size(1000, 640);
            Size = new Size(1180, 760);
            // Loading waits for Load because then the subclass constructor has finished. LoadAll
            // in the constructor would run before the subclass had set its fields, such as a
            // repository.
            Load += (_, _) =>
            {
                LoadRecords();
                ApplyFilter();
                ShowInEditor(null);
            };
        }

        protected abstract IReadOnlyList<T> LoadAll();

        /// <summary>Inserts the item and gives it the new id.</summary>
        protected abstract void Insert(T item);

        protected abstract void Update(T item);

        protected abstract void Delete(T item);

        /// <summary>The cells of a row, in the order of the columns.</summary>
        protected abstract object[] Cells(T item);

        /// <summary>Whether an item passes the filter and contains the search term.</summary>
        protected abstract bool Matches(T item, string filter, string term);

        /// <summary>Fills the editor from an item, or clears it for a new one.</summary>
        protected abstract void FillEditor(T? item);

        /// <summary>Builds an item from the editor, or shows why it can't and returns null.</summary>
        protected abstract T? BuildFromEditor();

        protected abstract string TitleOf(T item);

        protected abstract bool SameRecord(T a, T b);

        /// <summary>
        /// Rows get no extra styling unless a subclass overrides this.
        /// </summary>
        protected virtual void StyleRow(DataGridViewRow row, T item)
        {
        }

        /// <summary>Adds a row of two labelled fields to the editor; a null second field lets the first span the row.</summary>
        protected void AddEditorRow(string label, Control input, string? label2 = null, Control? input2 = null)
        {
            // Each row is 34 pixels high. The label goes in column 0 and the input in column 1.
            // Without both label2 and input2, the input spans columns 1 to 3; for example, a lone
            // Subject field fills the row after its label.
            editorFields.RowStyles.Add(new RowStyle(SizeType.Absolute, 34F));
            editorFields.Controls.Add(FieldLabel(label), 0, _editorRow);
            input.Dock = DockStyle.Fill;
            input.Margin = new Padding(0, 2, 10, 4);
            input.Font = new Font("Segoe UI", 9.5f);
            editorFields.Controls.Add(input, 1, _editorRow);
            if (label2 == null || input2 == null)
            {
                editorFields.SetColumnSpan(input, 3);
            }
            else
            {
                editorFields.Controls.Add(FieldLabel(label2), 2, _editorRow);
                input2.Dock = DockStyle.Fill;
                input2.Margin = new Padding(0, 2, 10, 4);
                input2.Font = new Font("Segoe UI", 9.5f);
                editorFields.Controls.Add(input2, 3, _editorRow);
            }
            _editorRow++;
        }

        /// <summary>
        /// This is a case-insensitive substring test. An empty term matches any string, because
        /// IndexOf of "" is 0.
        /// </summary>
        protected static bool Contains(string source, string term) =>
            source.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0;

        protected static void SetDate(DateTimePicker picker, DateTime? value)
        {
            // A null value leaves the old date in the picker but unticks it, so GetDate reads it
            // back as null.
            if (value.HasValue) picker.Value = value.Value;
            picker.Checked = value.HasValue;
        }

        protected static DateTime? GetDate(DateTimePicker picker) => picker.Checked ? picker.Value.Date : (DateTime?)null;

        private static Label FieldLabel(string text) => new Label
        {
            Text = text, Dock = DockStyle.Fill, Font = new Font("Segoe UI Semibold", 9.5f, FontStyle.Bold),
            ForeColor = AppConstants.DarkBlue, TextAlign = ContentAlignment.MiddleLeft, BackColor = AppConstants.White
        };

        private void LoadRecords()
        {
            // The list is cleared first, so a failed load leaves it empty rather than stale. The
            // error is logged under the runtime type's name.
            _all.Clear();
            try { _all.AddRange(LoadAll()); }
            catch (Exception ex)
            {
                Logger.Log(ex, GetType().Name);
                lblStatus.Text = "Unable to load " + _plural + ".";
            }
        }

        private void ApplyFilter()
        {
            var term = txtSearch.Text.Trim();
            // With no filter selected, Matches receives an empty filter.
            var filter = cboFilter.SelectedItem as string ?? string.Empty;
            var filtered = _all.Where(item => Matches(item, filter, term)).ToList();

            // The grid is rebuilt under _loading, and all selection is cleared. The Current record
            // is then selected again only if it passed the filter; otherwise no row is selected,
            // but the editor keeps it.
            _loading = true;
            grid.Rows.Clear();
            foreach (var item in filtered)
            {
                // Rows.Add returns the new index. The Tag ties the row back to its item for
                // Grid_SelectionChanged and SelectRow.
                var row = grid.Rows[grid.Rows.Add(Cells(item))];
                row.Tag = item;
                StyleRow(row, item);
            }
            grid.ClearSelection();
            _loading = false;
            if (Current != null) SelectRow(Current);

            // For example, 3 matches out of 1250 notices gives "Showing 3 of 1,250 notice(s).",
            // because N0 adds group separators.
            lblStatus.Text = filtered.Count == 0
                ? "No " + _plural + " match the current filter."
                : $"Showing {filtered.Count:N0} of {_all.Count:N0} {_noun.ToLowerInvariant()}(s).";
        }

        /// <summary>
        /// A linear search stops at the first row whose Tag is the same record. Setting CurrentCell
        /// makes that row the grid's current row, and _loading keeps the editor from being
        /// refilled.
        /// </summary>
        private void SelectRow(T item)
        {
            foreach (DataGridViewRow row in grid.Rows)
            {
                if (row.Tag is T t && SameRecord(t, item))
                {
                    _loading = true;
                    row.Selected = true;
                    grid.CurrentCell = row.Cells[0];
                    _loading = false;
                    return;
                }
            }
        }

        private void Grid_SelectionChanged(object? sender, EventArgs e)
        {
            // Only selections made outside code reach the editor. A null current row, or one
            // without an item in its Tag, is ignored.
            if (!_loading && grid.CurrentRow?.Tag is T item)
            {
                ShowInEditor(item);
                lblStatus.Text = "Editing " + _noun.ToLowerInvariant() + ": " + TitleOf(item);
            }
        }

        /// <summary>
        /// ShowInEditor keeps Current, the editor fields and the Delete button in step. A null item
        /// clears the editor for a new record.
        /// </summary>
        private void ShowInEditor(T? item)
        {
            Current = item;
            FillEditor(item);
            btnDelete.Enabled = item != null;
        }

        private void BtnNew_Click(object? sender, EventArgs e)
        {
            grid.ClearSelection();
            // With Current null, the next Save inserts instead of updating.
            ShowInEditor(null);
            lblStatus.Text = "New " + _noun.ToLowerInvariant() + " – fill in the details, then Save.";
        }

        private void BtnSave_Click(object? sender, EventArgs e)
        {
            // Null means the subclass rejected the input and has already told the user.
            var item = BuildFromEditor();
            if (item == null) return;

            try
            {
                // A new record is inserted once; saving it again updates the inserted row.
                var isNew = Current == null;
                if (isNew) Insert(item);
                else Update(item);
                // Current is set before the reload, so ApplyFilter can select the saved row again
                // through SameRecord. The reload keeps the present search and filter, so a saved
                // record that no longer matches is not listed.
                Current = item;
                LoadRecords();
                ApplyFilter();
                btnDelete.Enabled = true;
                lblStatus.Text = (isNew ? "Saved " : "Updated ") + _noun.ToLowerInvariant() + ": " + TitleOf(item);
            }
            catch (Exception ex)
            {
                // On failure Current stays as it was. A failed insert therefore leaves Current
                // null, and the next Save tries an insert again.
                Logger.Log(ex, GetType().Name);
                MessageBox.Show("Unable to save the " + _noun.ToLowerInvariant() + ".", Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void BtnDelete_Click(object? sender, EventArgs e)
        {
            if (Current == null) return;

            // The title is kept now because Current is cleared before the status message is
            // written.
            var title = TitleOf(Current);
            // No is the default button, so pressing Enter does not delete.
            var confirm = MessageBox.Show("Delete " + _noun.ToLowerInvariant() + " '" + title + "'?\n\nThis action cannot be undone.",
                "Delete", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
            if (confirm != DialogResult.Yes) return;

            try
            {
                Delete(Current);
                // The editor is cleared before the reload, so ApplyFilter has no deleted record to
                // select again.
                ShowInEditor(null);
                LoadRecords();
                ApplyFilter();
                lblStatus.Text = "Deleted " + _noun.ToLowerInvariant() + " '" + title + "'.";
            }
            catch (Exception ex)
            {
                Logger.Log(ex, GetType().Name);
                MessageBox.Show("Unable to delete the " + _noun.ToLowerInvariant() + ".", Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
