/*
 * Loads every case from the case store into an in-memory list, then rebuilds the status drop-down
 * and runs the search and status filters to fill a read-only grid and five summary cards. That
 * list is the state the members share: the grid shows a filtered subset, while the summary cards
 * always count the whole list. Add, edit and delete go through AddCaseForm or CaseStore and then
 * reload, in this order: reload the list, rebuild the status drop-down, then filter. Rebuilding
 * the drop-down after each change keeps it listing only the statuses currently present. Each grid
 * row carries its CaseItem in Tag, which is how the buttons, double-click and context menu find
 * the case to act on.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Talromex.Models;
using Talromex.Services;
using Talromex.Utilities;

namespace Talromex.Forms;

/// <summary>
/// My Cases - a full management view of the advocate's legal case roster. Cases are shown in a
/// filterable / sortable grid with summary metric cards for a quick status snapshot. Cases can
/// be added, edited and deleted through <see cref="AddCaseForm"/> and the <see cref="CaseStore"/>.
/// </summary>
public class MyCasesForm : BaseForm
{
    private readonly IExceptionLogger _logger;
    private readonly CaseStore _caseStore;
    private readonly ClientStore _clientStore;
    /// <summary>
    /// Snapshot of every case from the store. Filtering never removes items from it, so the summary
    /// cards and the "of N" count in the status bar read it directly.
    /// </summary>
    private readonly List<CaseItem> _allCases = new();

    // ---------- Controls ----------
    private System.ComponentModel.IContainer? components = null;
    private Panel headerPanel = null!;
    private Label lblHeading = null!;
    private Label lblSubHeading = null!;
    private Panel summaryPanel = null!;
    private TableLayoutPanel summaryLayout = null!;
    private Label lblTotalValue = null!;
    private Label lblPendingValue = null!;
    private Label lblProgressValue = null!;
    private Label lblHearingValue = null!;
    private Label lblDisposedValue = null!;
    private Panel toolbarPanel = null!;
    private Panel searchBox = null!;
    private Label lblSearchIcon = null!;
    private TextBox txtSearch = null!;
    private ComboBox cboStatus = null!;
    private Button btnAdd = null!;
    private Button btnEdit = null!;
    private Button btnDelete = null!;
    private DataGridView grid = null!;
    private ContextMenuStrip gridMenu = null!;
    private ToolStripMenuItem menuEdit = null!;
    private ToolStripMenuItem menuDelete = null!;
    private Panel statusBar = null!;
    private Label lblStatus = null!;

    public MyCasesForm(IExceptionLogger logger, CaseStore caseStore, ClientStore clientStore)
    {
        _logger = logger;
        _caseStore = caseStore;
        _clientStore = clientStore;
        // BuildColumns must come after this call, because the grid it fills is created inside
        // InitializeComponent.
        InitializeComponent();
        BuildColumns();
    }

    // =====================================================================
    // Loading & filtering
    // =====================================================================
    private void MyCasesForm_Load(object? sender, EventArgs e)
    {
        try
        {
            var registration = ApplicationSession.CurrentRegistration;
            // With no registration the designer text "Cases assigned to you" stays.
            if (registration is not null)
            {
                lblSubHeading.Text = $"Cases assigned to {registration.AdvocateName}";
            }

            // Order matters: statuses for the drop-down come from the loaded cases, and
            // ApplyFilter reads the drop-down's selection. Setting SelectedIndex inside
            // PopulateStatusFilter already raises Filter_Changed, so the grid is filled there and
            // again here.
            LoadCases();
            PopulateStatusFilter();
            ApplyFilter();
        }
        catch (Exception ex)
        {
            // Load failures are only logged; the form stays open with whatever was filled before
            // the exception.
            _logger.Log(ex, nameof(MyCasesForm));
        }
    }

    private void LoadCases()
    {
        // Contents are replaced rather than the list itself, since the field is readonly.
        _allCases.Clear();
        _allCases.AddRange(_caseStore.GetAll());
    }

    private void PopulateStatusFilter()
    {
        cboStatus.Items.Clear();
        cboStatus.Items.Add("All Statuses");
        // Distinct and OrderBy use the default string comparison, so statuses differing only in
        // case appear as separate entries.
        foreach (var status in _allCases.Select(c => c.Status).Distinct().OrderBy(s => s))
        {
            cboStatus.Items.Add(status);
        }
        // Resets any earlier status choice to "All Statuses" after each refresh.
        cboStatus.SelectedIndex = 0;
    }

    private void Filter_Changed(object? sender, EventArgs e) => ApplyFilter();

    private void ApplyFilter()
    {
        var term = txtSearch.Text.Trim();
        // No selection is treated the same as "All Statuses".
        var status = cboStatus.SelectedItem as string ?? "All Statuses";

        // Both tests ignore case: with term "high" and status "Pending", a case in "High Court"
        // with status "pending" matches. An empty term matches every case.
        var filtered = _allCases.Where(c =>
        {
            var matchesStatus = status == "All Statuses" || string.Equals(c.Status, status, StringComparison.OrdinalIgnoreCase);
            var matchesSearch = term.Length == 0 ||
                                ContainsText(c.CaseNumber, term) ||
                                ContainsText(c.Title, term) ||
                                ContainsText(c.Court, term) ||
                                ContainsText(c.Stage, term);
            return matchesStatus && matchesSearch;
        }).ToList();

        PopulateGrid(filtered);
        UpdateSummary();
        // Example: 3 matches out of 10 cases gives "Showing 3 of 10 case(s)."; N0 adds
        // culture-specific group separators for large counts.
        lblStatus.Text = filtered.Count == 0
            ? "No cases match the current filter."
            : $"Showing {filtered.Count:N0} of {_allCases.Count:N0} case(s).";
    }

    // =====================================================================
    // Grid
    // =====================================================================
    private static readonly (string Header, int Weight)[] GridColumns =
    {
        ("Case Number", 150), ("Title", 300), ("Court", 150),
        ("Stage", 150), ("Next Hearing", 120), ("Status", 130)
    };

    private void BuildColumns()
    {
        grid.Columns.Clear();
        foreach (var (header, weight) in GridColumns)
        {
            // FillWeight values are relative: they total 1000, so Title takes 300/1000, or 30%, of
            // the width. Columns are not sortable, so rows keep the store's order.
            grid.Columns.Add(new DataGridViewTextBoxColumn
            {
                HeaderText = header,
                AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill,
                FillWeight = weight,
                SortMode = DataGridViewColumnSortMode.NotSortable
            });
        }
    }

    private void PopulateGrid(IReadOnlyList<CaseItem> cases)
    {
        grid.SuspendLayout();
        grid.Rows.Clear();
        foreach (var c in cases)
        {
            // Values must follow the GridColumns order; a missing NextHearing shows "-".
            var rowIndex = grid.Rows.Add(
                c.CaseNumber, c.Title, c.Court, c.Stage,
                c.NextHearing?.ToString("dd MMM yyyy") ?? "-",
                c.Status);
            // Tag holds the CaseItem for GetSelectedCase. Index 5 below is the Status column's
            // position in GridColumns, so reordering the columns would colour the wrong cell.
            var row = grid.Rows[rowIndex];
            row.Tag = c;
            // Colour-code the status cell
            row.Cells[5].Style.ForeColor = StatusColor(c.Status);
            row.Cells[5].Style.Font = UiTheme.BoldCellFont;
        }
        // Leaves no row highlighted after every refill.
        grid.ClearSelection();
        grid.ResumeLayout();
    }

    private void UpdateSummary()
    {
        lblTotalValue.Text = _allCases.Count.ToString();
        lblPendingValue.Text = CountByStatus("Pending").ToString();
        lblProgressValue.Text = CountByStatus("In Progress").ToString();
        // Counts by date, not by the "Hearing Today" status, and needs NextHearing to equal
        // today's midnight exactly, so a value with a time of day is not counted.
        lblHearingValue.Text = _allCases.Count(c => c.NextHearing == DateTime.Today).ToString();
        // Disposed and Closed share one card, so the two counts are summed.
        lblDisposedValue.Text = (CountByStatus("Disposed") + CountByStatus("Closed")).ToString();
    }

    private static bool ContainsText(string source, string term) =>
        source.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0;

    private int CountByStatus(string status) =>
        _allCases.Count(c => string.Equals(c.Status, status, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Matching here is exact and case-sensitive, unlike CountByStatus; for example "pending"
    /// counts on the Pending card but is drawn in TextDark.
    /// </summary>
    private static Color StatusColor(string status) => status switch
    {
        "Pending"         => AppConstants.AccentBlue,
        "In Progress"     => AppConstants.AccentAmber,
        "Hearing Today"   => AppConstants.AccentGreen,
        "Awaiting Orders" => AppConstants.AccentPurple,
        "Disposed"        => AppConstants.AccentTeal,
        "Closed"          => AppConstants.AccentRed,
        _                 => AppConstants.TextDark
    };

    // =====================================================================
    // Event handlers
    // =====================================================================
    private void TxtSearch_KeyDown(object? sender, KeyEventArgs e)
    {
        // The search box filters only on Enter, while the status drop-down filters as soon as it
        // changes. SuppressKeyPress keeps the Enter key out of the text box.
        if (e.KeyCode == Keys.Return)
        {
            e.SuppressKeyPress = true;
            ApplyFilter();
        }
    }

    /// <summary>
    /// Null when there is no current row; rows added here always carry a CaseItem.
    /// </summary>
    private CaseItem? GetSelectedCase() => grid.CurrentRow?.Tag as CaseItem;

    private void Grid_SelectionChanged(object? sender, EventArgs e)
    {
        var hasSelection = GetSelectedCase() is not null;
        btnEdit.Enabled = hasSelection;
        btnDelete.Enabled = hasSelection;
    }

    private void Grid_CellDoubleClick(object? sender, DataGridViewCellEventArgs e)
    {
        // RowIndex is -1 for a header double-click, which is ignored.
        if (e.RowIndex >= 0) EditSelectedCase();
    }

    private void Grid_CellMouseDown(object? sender, DataGridViewCellMouseEventArgs e)
    {
        // Moves both selection and CurrentRow to the row under the cursor before the menu opens,
        // so Edit and Delete act on the row that was right-clicked.
        if (e.Button == MouseButtons.Right && e.RowIndex >= 0)
        {
            grid.ClearSelection();
            grid.Rows[e.RowIndex].Selected = true;
            grid.CurrentCell = grid.Rows[e.RowIndex].Cells[e.ColumnIndex];
        }
    }

    private void GridMenu_Opening(object? sender, System.ComponentModel.CancelEventArgs e)
    {
        // The menu does not open when no case is current.
        if (GetSelectedCase() is null) e.Cancel = true;
    }

    private void BtnAdd_Click(object? sender, EventArgs e)
    {
        try
        {
            using var form = new AddCaseForm(_logger, _caseStore, _clientStore);
            // In add mode the dialog stays open for the next entry and ends with Cancel, so the
            // list is refreshed whatever it returns.
            var before = _allCases.Count;
            form.ShowDialog(this);
            RefreshCases();
            // The message appears only if the total grew, for example from 10 to 12; it does not
            // appear if nothing was saved.
            if (_allCases.Count > before) lblStatus.Text = "New case added.";
        }
        catch (Exception ex)
        {
            _logger.Log(ex, nameof(MyCasesForm));
            MessageBox.Show("Unable to add a new case.", "My Cases", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    private void BtnEdit_Click(object? sender, EventArgs e) => EditSelectedCase();

    private void EditSelectedCase()
    {
        var selected = GetSelectedCase();
        if (selected is null) return;

        try
        {
            using var form = new AddCaseForm(_logger, _caseStore, _clientStore);
            // Must run before ShowDialog; the list reloads only when the dialog returns OK.
            form.ConfigureForEdit(selected);
            if (form.ShowDialog(this) == DialogResult.OK)
            {
                RefreshCases();
            }
        }
        catch (Exception ex)
        {
            _logger.Log(ex, nameof(MyCasesForm));
            MessageBox.Show("Unable to edit the selected case.", "My Cases", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    private void BtnDelete_Click(object? sender, EventArgs e)
    {
        var selected = GetSelectedCase();
        if (selected is null) return;

        // Button2 makes "No" the default, so pressing Enter does not delete.
        var confirm = MessageBox.Show(
            $"Are you sure you want to delete case '{selected.CaseNumber}'?\n\nThis action cannot be undone.",
            "Delete Case", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
        if (confirm != DialogResult.Yes) return;

        try
        {
            // The selected object was captured before the refresh, so its CaseNumber is still
            // available for the message after the rows are rebuilt.
            _caseStore.Delete(selected.CaseId);
            RefreshCases();
            lblStatus.Text = $"Case '{selected.CaseNumber}' deleted.";
        }
        catch (Exception ex)
        {
            _logger.Log(ex, nameof(MyCasesForm));
            MessageBox.Show("Unable to delete the selected case.", "My Cases", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Same load, filter-rebuild, apply sequence as form load.
    /// </summary>
    private void RefreshCases()
    {
        LoadCases();
        PopulateStatusFilter();
        ApplyFilter();
    }

    // =====================================================================
    // Designer-generated code
    // =====================================================================
    protected override void Dispose(bool disposing)
    {
        // components owns gridMenu, so disposing it releases the context menu.
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Docked controls are laid out in reverse order of addition: headerPanel, added last, takes
    /// the top edge first. statusBar takes the bottom, summary and toolbar stack under the header,
    /// and gridHost fills the remainder.
    /// </summary>
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        SuspendLayout();

        // --- header ----
        headerPanel = new Panel
        {
            Dock = DockStyle.Top,
            Height = 64,
            BackColor = AppConstants.SidebarDark
        };
        lblHeading = new Label
        {
            Text = "📁  My Cases",
            Dock = DockStyle.Top,
            Height = 36,
            ForeColor = AppConstants.White,
            Font = new Font("Segoe UI", 15f, FontStyle.Bold),
            Padding = new Padding(18, 8, 0, 0)
        };
        lblSubHeading = new Label
        {
            Text = "Cases assigned to you",
            Dock = DockStyle.Top,
            Height = 24,
            ForeColor = AppConstants.SidebarText,
            Font = new Font("Segoe UI", 8.5f),
            Padding = new Padding(20, 0, 0, 0)
        };
        headerPanel.Controls.Add(lblSubHeading);
        headerPanel.Controls.Add(lblHeading);

        // --- summary metric cards ----
        summaryPanel = new Panel
        {
            Dock = DockStyle.Top,
            Height = 96,
            BackColor = AppConstants.ContentBg,
            Padding = new Padding(12, 12, 12, 4)
        };
        summaryLayout = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            ColumnCount = 5,
            RowCount = 1,
            BackColor = AppConstants.ContentBg
        };
        for (var col = 0; col < 5; col++)
        {
            summaryLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 20f));
        }

        summaryLayout.Controls.Add(BuildSummaryCard("Total Cases", AppConstants.AccentBlue, out lblTotalValue), 0, 0);
        summaryLayout.Controls.Add(BuildSummaryCard("Pending", AppConstants.AccentBlue, out lblPendingValue), 1, 0);
        summaryLayout.Controls.Add(BuildSummaryCard("In Progress", AppConstants.AccentAmber, out lblProgressValue), 2, 0);
        summaryLayout.Controls.Add(BuildSummaryCard("Hearing Today", AppConstants.AccentGreen, out lblHearingValue), 3, 0);
        summaryLayout.Controls.Add(BuildSummaryCard("Disposed / Closed", AppConstants.AccentTeal, out lblDisposedValue), 4, 0);
        summaryPanel.Controls.Add(summaryLayout);

        // --- toolbar (search + filter + actions) ----
        toolbarPanel = new Panel
        {
            Dock = DockStyle.Top,
            Height = 56,
            BackColor = AppConstants.ContentBg,
            Padding = new Padding(12, 6, 12, 10)
        };
        searchBox = new Panel
        {
            Location = new Point(12, 8),
            Size = new Size(420, 34),
            BackColor = AppConstants.White,
            BorderStyle = BorderStyle.FixedSingle,
            Anchor = AnchorStyles.Top | AnchorStyles.Left
        };
        lblSearchIcon = new Label
        {
            Text = "\U0001F50D",
            Dock = DockStyle.Left,
            Width = 34,
            Font = new Font("Segoe UI Emoji", 10f),
            ForeColor = AppConstants.TextMuted,
            TextAlign = ContentAlignment.MiddleCenter,
            BackColor = AppConstants.White
        };
        txtSearch = new TextBox
        {
            Dock = DockStyle.Fill,
            BorderStyle = BorderStyle.None,
            Font = new Font("Segoe UI", 11f),
            BackColor = AppConstants.White
        };
        WinFormsCompat.SetPlaceholder(txtSearch, "Search by case number, title, court or stage…", true);
        txtSearch.KeyDown += TxtSearch_KeyDown;
        var searchHost = new Panel
        {
            Dock = DockStyle.Fill,
            Padding = new Padding(0, 6, 8, 0),
            BackColor = AppConstants.White
        };
        searchHost.Controls.Add(txtSearch);
        searchBox.Controls.Add(searchHost);
        searchBox.Controls.Add(lblSearchIcon);

        cboStatus = new ComboBox
        {
            Location = new Point(444, 8),
            Size = new Size(190, 34),
            DropDownStyle = ComboBoxStyle.DropDownList,
            FlatStyle = FlatStyle.Flat,
            Font = new Font("Segoe UI", 10f),
            Anchor = AnchorStyles.Top | AnchorStyles.Left
        };
        cboStatus.SelectedIndexChanged += Filter_Changed;

        // right-aligned action buttons
        var actionHost = new FlowLayoutPanel
        {
            Dock = DockStyle.Right,
            FlowDirection = FlowDirection.RightToLeft,
            WrapContents = false,
            AutoSize = true,
            BackColor = AppConstants.ContentBg,
            Padding = new Padding(0, 4, 0, 0)
        };
        btnDelete = UiTheme.CreateSecondaryButton("🗑  Delete", 110);
        btnDelete.BackColor = AppConstants.AccentRed;
        btnDelete.Enabled = false;
        btnDelete.Click += BtnDelete_Click;
        btnEdit = UiTheme.CreateSecondaryButton("✏  Edit", 110);
        btnEdit.Enabled = false;
        btnEdit.Click += BtnEdit_Click;
        btnAdd = UiTheme.CreatePrimaryButton("➕  Add Case", 130);
        btnAdd.Click += BtnAdd_Click;
        actionHost.Controls.Add(btnDelete);
        actionHost.Controls.Add(btnEdit);
        actionHost.Controls.Add(btnAdd);

        toolbarPanel.Controls.Add(searchBox);
        toolbarPanel.Controls.Add(cboStatus);
        toolbarPanel.Controls.Add(actionHost);

        // --- grid ----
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
            Font = new Font("Segoe UI", 9f),
            Padding = new Padding(12, 0, 12, 8)
        };
        grid.ColumnHeadersDefaultCellStyle.BackColor = AppConstants.SidebarDark;
        grid.ColumnHeadersDefaultCellStyle.ForeColor = AppConstants.White;
        grid.ColumnHeadersDefaultCellStyle.Font = new Font("Segoe UI", 9f, FontStyle.Bold);
        grid.ColumnHeadersDefaultCellStyle.Padding = new Padding(6, 0, 4, 0);
        grid.DefaultCellStyle.BackColor = AppConstants.White;
        grid.DefaultCellStyle.SelectionBackColor = AppConstants.SidebarSelected;
        grid.DefaultCellStyle.SelectionForeColor = AppConstants.White;
        grid.DefaultCellStyle.Padding = new Padding(6, 2, 4, 2);
        grid.AlternatingRowsDefaultCellStyle.BackColor = Color.FromArgb(247, 249, 252);
        grid.RowTemplate.Height = 30;
        gridMenu = new ContextMenuStrip(components);
        menuEdit = new ToolStripMenuItem("✏  Edit Case");
        menuEdit.Click += BtnEdit_Click;
        menuDelete = new ToolStripMenuItem("🗑  Delete Case");
        menuDelete.Click += BtnDelete_Click;
        gridMenu.Items.Add(menuEdit);
        gridMenu.Items.Add(menuDelete);
        gridMenu.Opening += GridMenu_Opening;
        grid.ContextMenuStrip = gridMenu;
        grid.SelectionChanged += Grid_SelectionChanged;
        grid.CellDoubleClick += Grid_CellDoubleClick;
        grid.CellMouseDown += Grid_CellMouseDown;

        var gridHost = new Panel
        {
            Dock = DockStyle.Fill,
            BackColor = AppConstants.ContentBg,
            Padding = new Padding(12, 0, 12, 8)
        };
        gridHost.Controls.Add(grid);

        // --- status bar ----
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
            Font = new Font("Segoe UI", 8.5f),
            TextAlign = ContentAlignment.MiddleLeft,
            Padding = new Padding(12, 0, 0, 0)
        };
        statusBar.Controls.Add(lblStatus);

        // --- assemble ----
        Controls.Add(gridHost);
        Controls.Add(toolbarPanel);
        Controls.Add(summaryPanel);
        Controls.Add(statusBar);
        Controls.Add(headerPanel);

        AutoScaleMode = AutoScaleMode.Font;
        BackColor = AppConstants.ContentBg;
        Text = "My Cases  -  TALROMEX";
        StartPosition = FormStartPosition.CenterParent;
        MinimumSize = new Size(960, 600);
        Size = new Size(1180, 760);
        Load += MyCasesForm_Load;
        ResumeLayout(true);
    }

    /// <summary>
    /// Builds a metric card (accent left bar, large value, caption). The value label is exposed
    /// via the out parameter so it can be updated later.
    /// </summary>
    private static Panel BuildSummaryCard(string caption, Color accent, out Label valueLabel)
    {
        // Card layout: accent strip on the left, large value above a caption, with a one-pixel
        // border painted on each repaint.
        var card = new Panel
        {
            Dock = DockStyle.Fill,
            Margin = new Padding(6),
            BackColor = AppConstants.White
        };
        card.Paint += (_, e) =>
        {
            using var pen = new Pen(AppConstants.CardBorder);
            // Width-1 and Height-1 keep the right and bottom edges inside the client area.
            e.Graphics.DrawRectangle(pen, 0, 0, card.Width - 1, card.Height - 1);
        };

        var leftBar = new Panel
        {
            Dock = DockStyle.Left,
            Width = 5,
            BackColor = accent
        };
        // Returned through the out parameter so the caller can keep it in a field that
        // UpdateSummary writes to.
        valueLabel = new Label
        {
            Text = "0",
            Dock = DockStyle.Top,
            Height = 38,
            Font = new Font("Segoe UI", 20f, FontStyle.Bold),
            ForeColor = AppConstants.TextDark,
            TextAlign = ContentAlignment.MiddleLeft,
            Padding = new Padding(14, 6, 0, 0)
        };
        var captionLabel = new Label
        {
            Text = caption,
            Dock = DockStyle.Top,
            Height = 22,
            Font = new Font("Segoe UI", 8.5f),
            ForeColor = AppConstants.TextMuted,
            TextAlign = ContentAlignment.MiddleLeft,
            Padding = new Padding(16, 0, 0, 0)
        };

        // Added in reverse so leftBar docks first and takes the left strip, then valueLabel docks
        // at the top above captionLabel.
        card.Controls.Add(captionLabel);
        card.Controls.Add(valueLabel);
        card.Controls.Add(leftBar);
        return card;
    }
}
