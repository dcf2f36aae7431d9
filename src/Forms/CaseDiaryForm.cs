/*
 * Shows a day-by-day hearing diary for saved cases. On load, the form copies every case from the
 * case store into an in-memory list and bolds each distinct hearing date on the calendar. ShowDay
 * then filters that list to one date and fills the grid. The calendar, the today button and the
 * previous/next buttons all route through ShowDay, which keeps the selected date, the labels and
 * the grid in sync. Opening a row shows an edit dialog; when it returns OK, the list is reloaded
 * so the bolded dates and the day's rows reflect the edit.
 */
namespace Talromex.Forms;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Talromex.Models;
using Talromex.Services;
using Talromex.Utilities;

/// <summary>
/// Case Diary page. A day-wise view over the saved cases plus a calendar that
/// highlights every date on which a hearing is scheduled. Selecting a date
/// lists the cases (hearings) of that day; double-clicking a case opens it for
/// further reference.
/// </summary>
public class CaseDiaryForm : BaseForm
{
    private readonly IExceptionLogger _logger;
    private readonly CaseStore _caseStore;
    private readonly ClientStore _clientStore;
    /// <summary>
    /// In-memory copy of every stored case. ShowDay and HighlightHearingDates read only this list,
    /// so it must be refilled by LoadCases after any change to the store.
    /// </summary>
    private readonly List<CaseItem> _allCases = new();
    /// <summary>
    /// Always held as a date with no time part, because ShowDay stores date.Date. The previous/next
    /// buttons step from this value rather than from the calendar.
    /// </summary>
    private DateTime _selectedDate = DateTime.Today;

    public CaseDiaryForm(IExceptionLogger logger, CaseStore caseStore, ClientStore clientStore)
    {
        _logger = logger;
        _caseStore = caseStore;
        _clientStore = clientStore;

        // The grid is created inside InitializeComponent, so BuildColumns has to run after it.
        InitializeComponent();
        BuildColumns();
    }

    private void CaseDiaryForm_Load(object? sender, EventArgs e)
    {
        try
        {
            // The cases must be loaded first, because ShowDay filters _allCases and would
            // otherwise show an empty day.
            LoadCases();
            calendar.SetDate(_selectedDate);
            ShowDay(_selectedDate);
        }
        catch (Exception ex)
        {
            // A failure is logged and reported in the status bar instead of stopping the form from
            // opening.
            _logger.Log(ex, nameof(CaseDiaryForm));
            lblStatus.Text = "Unable to load the case diary.";
        }
    }

    private void LoadCases()
    {
        _allCases.Clear();
        _allCases.AddRange(_caseStore.GetAll());
        HighlightHearingDates();
    }

    /// <summary>
    /// Bolds every calendar date that carries at least one hearing.
    /// </summary>
    private void HighlightHearingDates()
    {
        calendar.RemoveAllBoldedDates();
        // Distinct on the date part means two hearings on the same day bold that date only once.
        // Cases without a next hearing are skipped.
        foreach (DateTime hearingDate in _allCases
                 .Where(c => c.NextHearing.HasValue)
                 .Select(c => c.NextHearing!.Value.Date)
                 .Distinct())
        {
            calendar.AddBoldedDate(hearingDate);
        }
        // The added bold dates only appear on the calendar after this refresh.
        calendar.UpdateBoldedDates();
    }

    private void BuildColumns()
    {
        grid.Columns.Clear();
        foreach ((string header, int weight) in GridColumns)
        {
            grid.Columns.Add(new DataGridViewTextBoxColumn
            {
                HeaderText = header,
                AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill,
                FillWeight = weight,
                SortMode = DataGridViewColumnSortMode.NotSortable
            });
        }
    }

    /// <summary>
    /// Lists the cases whose next hearing falls on the given date.
    /// </summary>
    private void ShowDay(DateTime date)
    {
        _selectedDate = date.Date;
        lblSelectedDate.Text = _selectedDate.ToString("dddd, dd MMMM yyyy");
        lblDateCaption.Text = _selectedDate == DateTime.Today ? "Today" : "Selected day";

        // A case with no next hearing yields null here and never matches. The matches are ordered
        // by court, so hearings in the same court sit together.
        List<CaseItem> hearings = _allCases
            .Where(c => c.NextHearing?.Date == _selectedDate)
            .OrderBy(c => c.Court)
            .ToList();

        PopulateGrid(hearings);
        lblDayCount.Text = $"{hearings.Count} hearing(s)";
        lblStatus.Text = hearings.Count == 0
            ? $"No hearings scheduled for {_selectedDate:dd MMM yyyy}."
            : $"{hearings.Count:N0} hearing(s) on {_selectedDate:dd MMM yyyy}.  Double-click a row to open the case.";
    }

    private void PopulateGrid(IReadOnlyList<CaseItem> cases)
    {
        grid.SuspendLayout();
        grid.Rows.Clear();
        foreach (CaseItem caseItem in cases)
        {
            // The values are passed in the same order as GridColumns, so each one lands under its
            // header.
            int rowIndex = grid.Rows.Add(
                caseItem.CaseNumber,
                BuildParties(caseItem),
                caseItem.Court,
                caseItem.Stage,
                caseItem.Status,
                caseItem.Remarks);

            DataGridViewRow row = grid.Rows[rowIndex];
            // The case object is stored on the row so that GetSelectedCase can recover it without
            // looking it up again.
            row.Tag = caseItem;

            // Colour-code the status cell for quick scanning.
            row.Cells[4].Style.ForeColor = StatusColor(caseItem.Status);
            row.Cells[4].Style.Font = UiTheme.BoldCellFont;
        }

        grid.ClearSelection();
        grid.ResumeLayout();
        // With the selection cleared, no case is selected, so Open stays off until
        // SelectionChanged enables it.
        btnOpen.Enabled = false;
    }

    private static string BuildParties(CaseItem c)
    {
        // The fallback builds the title from the parties. For example, an empty title with
        // petitioner " A " and respondent "B" gives "A vs. B". With petitioner "A" and an empty
        // respondent it gives just "A".
        if (!string.IsNullOrWhiteSpace(c.Title))
        {
            return c.Title;
        }

        string petitioner = c.Petitioner.Trim();
        string respondent = c.Respondent.Trim();
        if (petitioner.Length > 0 && respondent.Length > 0)
        {
            return petitioner + " vs. " + respondent;
        }

        return petitioner.Length > 0 ? petitioner : respondent;
    }

    // ---------------- Events ----------------

    private void Calendar_DateSelected(object? sender, DateRangeEventArgs e) => ShowDay(e.Start);

    private void BtnToday_Click(object? sender, EventArgs e)
    {
        calendar.SetDate(DateTime.Today);
        ShowDay(DateTime.Today);
    }

    private void BtnPrev_Click(object? sender, EventArgs e) => MoveDay(-1);

    private void BtnNext_Click(object? sender, EventArgs e) => MoveDay(1);

    private void MoveDay(int days)
    {
        // For example, from Monday 10 with days = -1 the target is Sunday 9. ShowDay is called
        // directly, so the grid updates no matter how the calendar reacts to SetDate.
        DateTime target = _selectedDate.AddDays(days);
        calendar.SetDate(target);
        ShowDay(target);
    }

    private CaseItem? GetSelectedCase() => grid.CurrentRow?.Tag as CaseItem;

    private void Grid_SelectionChanged(object? sender, EventArgs e)
    {
        btnOpen.Enabled = GetSelectedCase() != null;
    }

    private void Grid_CellDoubleClick(object? sender, DataGridViewCellEventArgs e)
    {
        // A double-click on the column header reports a RowIndex of -1, so it is ignored.
        if (e.RowIndex >= 0)
        {
            OpenSelectedCase();
        }
    }

    private void BtnOpen_Click(object? sender, EventArgs e) => OpenSelectedCase();

    private void OpenSelectedCase()
    {
        CaseItem? caseItem = GetSelectedCase();
        if (caseItem == null)
        {
            return;
        }

        try
        {
            // The dialog is disposed when this block ends, whether the edit was saved or
            // cancelled.
            using var form = new AddCaseForm(_logger, _caseStore, _clientStore);
            form.ConfigureForEdit(caseItem);
            if (form.ShowDialog(this) == DialogResult.OK)
            {
                // The edit may have moved the hearing date, so the list and the bolded dates are
                // rebuilt before the same day is shown again.
                LoadCases();
                ShowDay(_selectedDate);
            }
        }
        catch (Exception ex)
        {
            _logger.Log(ex, nameof(CaseDiaryForm));
            MessageBox.Show(
                "Unable to open the selected case.",
                "Case Diary",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Any status not listed here falls back to the normal text colour.
    /// </summary>
    private static Color StatusColor(string status) => status switch
    {
        "Pending" => AppConstants.AccentBlue,
        "In Progress" => AppConstants.AccentAmber,
        "Hearing Today" => AppConstants.AccentGreen,
        "Awaiting Orders" => AppConstants.AccentPurple,
        "Disposed" => AppConstants.AccentTeal,
        "Closed" => AppConstants.AccentRed,
        _ => AppConstants.TextDark
    };

    // ---------------- Designer ----------------

    private System.ComponentModel.IContainer components = null!;
    private Panel headerPanel = null!;
    private Label lblHeading = null!;
    private Label lblSubHeading = null!;
    private Panel sidePanel = null!;
    private MonthCalendar calendar = null!;
    private Button btnToday = null!;
    private Label lblDateCaption = null!;
    private Label lblDayCount = null!;
    private Panel toolbarPanel = null!;
    private Button btnPrev = null!;
    private Button btnNext = null!;
    private Label lblSelectedDate = null!;
    private Button btnOpen = null!;
    private DataGridView grid = null!;
    private Panel statusBar = null!;
    private Label lblStatus = null!;
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null)) components.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// For the form's top-level panels, later-added edge-docked panels take their edge first.
    /// gridHost is added first, so it fills whatever space is left.
    /// </summary>
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        this.SuspendLayout();
        
        headerPanel = new Panel { Dock = DockStyle.Top, Height = 64, BackColor = AppConstants.SidebarDark };
        lblHeading = new Label { Text = "📔  Case Diary", Dock = DockStyle.Top, Height = 36, ForeColor = AppConstants.White, Font = new Font("Segoe UI", 15F, FontStyle.Bold), Padding = new Padding(18, 8, 0, 0) };
        lblSubHeading = new Label { Text = "Day-wise hearings and case notes", Dock = DockStyle.Top, Height = 24, ForeColor = AppConstants.SidebarText, Font = new Font("Segoe UI", 8.5F), Padding = new Padding(20, 0, 0, 0) };
        headerPanel.Controls.Add(lblSubHeading);
        headerPanel.Controls.Add(lblHeading);

        sidePanel = new Panel { Dock = DockStyle.Left, Width = 280, BackColor = AppConstants.ContentBg, Padding = new Padding(14, 14, 8, 12) };
        calendar = new MonthCalendar { Dock = DockStyle.Top, MaxSelectionCount = 1, ShowTodayCircle = true, TitleBackColor = AppConstants.SidebarDark, TitleForeColor = AppConstants.White, Font = new Font("Segoe UI", 9F) };
        calendar.DateSelected += Calendar_DateSelected;
        btnToday = UiTheme.CreateSecondaryButton("📅  Go to Today", 160); btnToday.Location = new Point(2, 8); btnToday.Click += BtnToday_Click;
        lblDateCaption = new Label { Dock = DockStyle.Top, Height = 26, Text = "Selected day", Font = new Font("Segoe UI", 8.5F), ForeColor = AppConstants.TextMuted, TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(2, 14, 0, 0) };
        lblDayCount = new Label { Dock = DockStyle.Top, Height = 30, Text = "0 hearing(s)", Font = new Font("Segoe UI", 13F, FontStyle.Bold), ForeColor = AppConstants.TextDark, TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(2, 0, 0, 0) };
        Panel calendarActions = new Panel { Dock = DockStyle.Top, Height = 46, BackColor = AppConstants.ContentBg }; calendarActions.Controls.Add(btnToday);
        sidePanel.Controls.Add(lblDayCount); sidePanel.Controls.Add(lblDateCaption); sidePanel.Controls.Add(calendarActions);
        // Calendar is docked last so it ends up on top.
        sidePanel.Controls.Add(calendar);

        toolbarPanel = new Panel { Dock = DockStyle.Top, Height = 52, BackColor = AppConstants.ContentBg, Padding = new Padding(14, 10, 14, 6) };
        btnPrev = UiTheme.CreateSecondaryButton("◀  Prev Day", 120); btnPrev.Location = new Point(14, 10); btnPrev.Click += BtnPrev_Click;
        btnNext = UiTheme.CreateSecondaryButton("Next Day  ▶", 120); btnNext.Location = new Point(140, 10); btnNext.Click += BtnNext_Click;
        lblSelectedDate = new Label { Location = new Point(276, 10), AutoSize = true, Font = new Font("Segoe UI", 13F, FontStyle.Bold), ForeColor = AppConstants.TextDark, Padding = new Padding(0, 4, 0, 0) };
        btnOpen = UiTheme.CreatePrimaryButton("📂  Open Case", 140); btnOpen.Dock = DockStyle.Right; btnOpen.Enabled = false; btnOpen.Click += BtnOpen_Click;
        toolbarPanel.Controls.Add(lblSelectedDate); toolbarPanel.Controls.Add(btnNext); toolbarPanel.Controls.Add(btnPrev); toolbarPanel.Controls.Add(btnOpen);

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
            Font = new Font("Segoe UI", 9F)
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
        grid.SelectionChanged += Grid_SelectionChanged;
        grid.CellDoubleClick += Grid_CellDoubleClick;
        Panel gridHost = new Panel { Dock = DockStyle.Fill, BackColor = AppConstants.ContentBg, Padding = new Padding(14, 0, 14, 8) };
        gridHost.Controls.Add(grid);

        statusBar = new Panel { Dock = DockStyle.Bottom, Height = 26, BackColor = AppConstants.SidebarDark };
        lblStatus = new Label { Dock = DockStyle.Fill, Text = "Ready.", ForeColor = AppConstants.SidebarText, Font = new Font("Segoe UI", 8.5F), TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(12, 0, 0, 0) };
        statusBar.Controls.Add(lblStatus);

        this.Controls.Add(gridHost);
        this.Controls.Add(toolbarPanel);
        this.Controls.Add(sidePanel);
        this.Controls.Add(statusBar);
        this.Controls.Add(headerPanel);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.BackColor = AppConstants.ContentBg;
        this.Text = "Case Diary  -  TALROMEX";
        this.StartPosition = FormStartPosition.CenterParent;
        this.MinimumSize = new Size(980, 620);
        this.Size = new Size(1180, 760);
        this.Load += CaseDiaryForm_Load;
        this.ResumeLayout(true);
    }

    /// <summary>
    /// The weights are relative shares of the grid width. They total 1080, so Parties, at 300, gets
    /// about 28 percent.
    /// </summary>
    private static readonly (string Header, int Weight)[] GridColumns =
    {
        ("Case Number", 140),
        ("Parties", 300),
        ("Court", 160),
        ("Stage", 140),
        ("Status", 120),
        ("Remarks", 220)
    };
}
