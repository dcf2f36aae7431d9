/*
 * Shows all tasks from the repository in a filtered grid beside an edit panel, with summary counts
 * above them. Tasks are loaded into _all, ApplyFilter narrows that list in memory, and
 * PopulateGrid draws the rows, each row carrying its TaskItem in Tag. Selecting a row copies the
 * task into the editor. Save, Complete and Delete write through the repository, then reload and
 * re-filter so the grid and counts stay current. The shared _loading flag stops control events
 * from re-running the filter or reloading the editor while code itself is changing those controls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Talromex.Models;
using Talromex.Repositories;
using Talromex.Services;
using Talromex.Utilities;

namespace Talromex.Forms
{
    /// <summary>
    /// Tasks / to-do management: track reminders, assignments and deadlines with a
    /// filterable list and a full edit panel (title, priority, status, dates, linked case,
    /// assignee and a free flow body).
    /// </summary>
    public class TasksForm : BaseForm
    {
        /// <summary>
        /// Master spellings for priority and status. The filter and editor combos, the colour
        /// switches and the "Completed" count all compare against these exact strings, so renaming
        /// one here means renaming it there too.
        /// </summary>
        private static readonly string[] Priorities = new[] { "Urgent", "High", "Normal", "Low" };
        private static readonly string[] Statuses = new[] { "Pending", "In Progress", "On Hold", "Completed", "Cancelled" };

        private readonly ITaskRepository _repository;
        private readonly IExceptionLogger _logger;
        /// <summary>
        /// Every task from the last repository read. Filtering works on this list in memory and
        /// never queries again.
        /// </summary>
        private readonly List<TaskItem> _all = new List<TaskItem>();
        /// <summary>
        /// Id of the task in the editor; 0 means an unsaved new task, so Save inserts instead of
        /// updating. PopulateGrid uses it to reselect the row after a refresh.
        /// </summary>
        private int _currentId;
        /// <summary>
        /// While true, Filter_Changed and Grid_SelectionChanged do nothing, so changes made by code
        /// don't loop back into filtering or editor loads.
        /// </summary>
        private bool _loading;

        private System.ComponentModel.IContainer components = null;
        private Panel headerPanel = null;
        private Label lblHeading = null;
        private Label lblSubHeading = null;
        private Panel summaryPanel = null;
        private TableLayoutPanel summaryLayout = null;
        private Label lblTotalValue = null;
        private Label lblDueTodayValue = null;
        private Label lblOverdueValue = null;
        private Label lblCompletedValue = null;
        private Panel toolbarPanel = null;
        private Panel searchBox = null;
        private Label lblSearchIcon = null;
        private TextBox txtSearch = null;
        private ComboBox cboFilterPriority = null;
        private ComboBox cboFilterStatus = null;
        private Button btnNew = null;
        private Button btnComplete = null;
        private Button btnSave = null;
        private Button btnDelete = null;
        private Panel bodyPanel = null;
        private DataGridView grid = null;
        private Splitter splitter = null;
        private Panel editorPanel = null;
        private TableLayoutPanel editorFields = null;
        private TextBox txtTitle = null;
        private ComboBox cboPriority = null;
        private ComboBox cboStatus = null;
        private TextBox txtAssigned = null;
        private TextBox txtLinkedCase = null;
        private DateTimePicker dtpDue = null;
        private DateTimePicker dtpCompleted = null;
        private Label lblBody = null;
        private RichTextBox rtbDescription = null;
        private Panel statusBar = null;
        private Label lblStatus = null;

        /// <summary>
        /// Fill weights are relative. With a total of 570, the Task column gets 260/570, about 46%
        /// of the grid width.
        /// </summary>
        private static readonly (string Header, int Weight)[] GridColumns =
        {
            ("Task", 260), ("Priority", 90), ("Due", 100), ("Status", 120)
        };

        public TasksForm(ITaskRepository repository, IExceptionLogger logger)
        {
            // BuildColumns runs after InitializeComponent because the grid only exists once that
            // has run.
            _repository = repository;
            _logger = logger;
            InitializeComponent();
            BuildColumns();
        }

        /// <summary>
        /// Setting each filter's SelectedIndex raises Filter_Changed before any task is loaded, so
        /// that filter pass sees an empty _all. LoadTasks and ApplyFilter are therefore called
        /// explicitly afterwards.
        /// </summary>
        private void TasksForm_Load(object sender, EventArgs e)
        {
            cboPriority.Items.AddRange(Priorities);
            cboStatus.Items.AddRange(Statuses);

            cboFilterPriority.Items.Add("All Priorities");
            cboFilterPriority.Items.AddRange(Priorities);
            cboFilterPriority.SelectedIndex = 0;

            // The status filter lists the five real statuses plus three extra entries, "Due
            // Today", "Overdue" and "Open". ApplyFilter's switch recognises the extra entries by
            // their text.
            cboFilterStatus.Items.Add("All Statuses");
            cboFilterStatus.Items.AddRange(Statuses);
            cboFilterStatus.Items.Add("Due Today");
            cboFilterStatus.Items.Add("Overdue");
            cboFilterStatus.Items.Add("Open");
            cboFilterStatus.SelectedIndex = 0;

            LoadTasks();
            ApplyFilter();
            ClearEditor();
            if (grid.Rows.Count > 0) grid.Rows[0].Selected = true;
        }

        /// <summary>
        /// Columns are not sortable, so rows keep the order of the filtered list. PopulateGrid
        /// writes cells by index: 0 title, 1 priority, 2 due date, 3 status.
        /// </summary>
        private void BuildColumns()
        {
            grid.Columns.Clear();
            foreach (var (header, weight) in GridColumns)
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
        /// If the repository read throws, the error is logged and _all stays empty, so the summary
        /// shows zeros rather than stale counts.
        /// </summary>
        private void LoadTasks()
        {
            _all.Clear();
            try { _all.AddRange(_repository.GetAll()); }
            catch (Exception ex)
            {
                _logger.Log(ex, nameof(TasksForm));
                lblStatus.Text = "Unable to load tasks.";
            }

            UpdateSummary();
        }

        /// <summary>
        /// Counts cover every loaded task regardless of the current filter. The Completed count
        /// ignores case, unlike the colour switches.
        /// </summary>
        private void UpdateSummary()
        {
            lblTotalValue.Text = _all.Count.ToString();
            lblDueTodayValue.Text = _all.Count(t => t.IsDueToday).ToString();
            lblOverdueValue.Text = _all.Count(t => t.IsOverdue).ToString();
            lblCompletedValue.Text = _all.Count(t => string.Equals(t.Status, "Completed", StringComparison.OrdinalIgnoreCase)).ToString();
        }

        /// <summary>
        /// Shared handler for the search box and both filter combos.
        /// </summary>
        private void Filter_Changed(object sender, EventArgs e)
        {
            if (!_loading) ApplyFilter();
        }

        /// <summary>
        /// A task is kept only if it passes all three tests. For example, search "smith" with
        /// priority "High" and status "Open" keeps tasks whose priority is High (any case), that
        /// are not closed, and whose title, linked case, assignee or description contains "smith"
        /// in any case. A blank or whitespace search matches everything.
        /// </summary>
        private void ApplyFilter()
        {
            string term = txtSearch.Text.Trim();
            string priority = cboFilterPriority.SelectedItem as string ?? "All Priorities";
            string status = cboFilterStatus.SelectedItem as string ?? "All Statuses";

            var filtered = _all.Where(t =>
            {
                bool priorityMatch = priority == "All Priorities" ||
                                     string.Equals(t.Priority, priority, StringComparison.OrdinalIgnoreCase);

                bool statusMatch = status switch
                {
                    "All Statuses" => true,
                    "Due Today" => t.IsDueToday,
                    "Overdue" => t.IsOverdue,
                    "Open" => !t.IsClosed,
                    _ => string.Equals(t.Status, status, StringComparison.OrdinalIgnoreCase)
                };

                bool searchMatch = string.IsNullOrEmpty(term) ||
                    Contains(t.Title, term) || Contains(t.LinkedCase, term) ||
                    Contains(t.AssignedTo, term) || Contains(t.Description, term);

                return priorityMatch && statusMatch && searchMatch;
            }).ToList();

            PopulateGrid(filtered);
            // The N0 format adds thousands separators for the current culture, e.g. "Showing 3 of
            // 1,204 task(s).".
            lblStatus.Text = filtered.Count == 0
                ? "No tasks match the current filter."
                : $"Showing {filtered.Count:N0} of {_all.Count:N0} task(s).";
        }

        /// <summary>
        /// _loading is held while rows are rebuilt so clearing and adding rows does not push grid
        /// rows into the editor.
        /// </summary>
        private void PopulateGrid(IReadOnlyList<TaskItem> items)
        {
            _loading = true;
            grid.SuspendLayout();
            grid.Rows.Clear();
            foreach (var item in items)
            {
                // Due dates show as two-digit day, short month name and four-digit year; tasks
                // with no due date show "-".
                string due = item.DueDate?.ToString("dd MMM yyyy") ?? "-";
                int idx = grid.Rows.Add(item.Title, item.Priority, due, item.Status);
                var row = grid.Rows[idx];
                row.Tag = item;

                row.Cells[1].Style.ForeColor = PriorityColor(item.Priority);
                row.Cells[1].Style.Font = UiTheme.BoldCellFont;

                var statusCell = row.Cells[3];
                statusCell.Style.ForeColor = StatusColor(item);
                statusCell.Style.Font = UiTheme.BoldCellFont;

                if (item.IsOverdue)
                {
                    row.Cells[2].Style.ForeColor = AppConstants.AccentRed;
                }

                if (item.IsClosed)
                {
                    row.Cells[0].Style.ForeColor = AppConstants.TextMuted;
                }
            }
            grid.ClearSelection();
            grid.ResumeLayout();
            _loading = false;

            // Reselects the task being edited if it is still in the filtered rows. When the filter
            // hides it, no row is selected and the editor keeps its contents.
            if (_currentId != 0) SelectRowById(_currentId);
        }

        /// <summary>
        /// Exact, case-sensitive match. Any other spelling falls back to TextDark, even though the
        /// filter matched it ignoring case.
        /// </summary>
        private static Color PriorityColor(string priority)
        {
            return priority switch
            {
                "Urgent" => AppConstants.AccentRed,
                "High" => AppConstants.AccentAmber,
                "Normal" => AppConstants.AccentBlue,
                "Low" => AppConstants.TextMuted,
                _ => AppConstants.TextDark
            };
        }

        /// <summary>
        /// An overdue task is always shown red, whatever its status.
        /// </summary>
        private static Color StatusColor(TaskItem t)
        {
            if (t.IsOverdue) return AppConstants.AccentRed;
            return t.Status switch
            {
                "Pending" => AppConstants.TextMuted,
                "In Progress" => AppConstants.AccentBlue,
                "On Hold" => AppConstants.AccentAmber,
                "Completed" => AppConstants.AccentGreen,
                "Cancelled" => AppConstants.TextMuted,
                _ => AppConstants.TextDark
            };
        }

        /// <summary>
        /// Setting CurrentCell makes the grid's current row follow the selection, so GetSelected
        /// returns this task. _loading stops that change from reloading the editor. An id with no
        /// matching row leaves the selection as it is.
        /// </summary>
        private void SelectRowById(int taskId)
        {
            foreach (DataGridViewRow row in grid.Rows)
            {
                if (row.Tag is TaskItem t && t.TaskId == taskId)
                {
                    _loading = true;
                    row.Selected = true;
                    grid.CurrentCell = row.Cells[0];
                    _loading = false;
                    return;
                }
            }
        }

        /// <summary>
        /// Reads the current row rather than SelectedRows. Returns null when there is no current
        /// row or its Tag is not a TaskItem.
        /// </summary>
        private TaskItem GetSelected() => grid.CurrentRow?.Tag as TaskItem;

        private void Grid_SelectionChanged(object sender, EventArgs e)
        {
            if (_loading) return;
            var item = GetSelected();
            if (item != null) LoadIntoEditor(item);
        }

        /// <summary>
        /// Priority or status values outside the master arrays (the check is case-sensitive) show
        /// as "Normal" or "Pending", and the next save writes that shown value back. Complete is
        /// disabled for closed tasks.
        /// </summary>
        private void LoadIntoEditor(TaskItem item)
        {
            _loading = true;
            _currentId = item.TaskId;
            txtTitle.Text = item.Title;
            cboPriority.SelectedItem = Priorities.Contains(item.Priority) ? item.Priority : "Normal";
            cboStatus.SelectedItem = Statuses.Contains(item.Status) ? item.Status : "Pending";
            txtAssigned.Text = item.AssignedTo;
            txtLinkedCase.Text = item.LinkedCase;
            SetDate(dtpDue, item.DueDate);
            SetDate(dtpCompleted, item.CompletedDate);
            rtbDescription.Text = item.Description;
            _loading = false;

            btnDelete.Enabled = true;
            btnComplete.Enabled = !item.IsClosed;
            lblStatus.Text = "Editing task: " + item.Title;
        }

        /// <summary>
        /// Resets to defaults for a new task: Normal, Pending, assigned to "Self", due today, no
        /// completed date. Setting _currentId to 0 makes the next Save an insert.
        /// </summary>
        private void ClearEditor()
        {
            _loading = true;
            _currentId = 0;
            txtTitle.Text = string.Empty;
            cboPriority.SelectedItem = "Normal";
            cboStatus.SelectedItem = "Pending";
            txtAssigned.Text = "Self";
            txtLinkedCase.Text = string.Empty;
            SetDate(dtpDue, DateTime.Today);
            SetDate(dtpCompleted, null);
            rtbDescription.Text = string.Empty;
            _loading = false;

            btnDelete.Enabled = false;
            btnComplete.Enabled = false;
        }

        /// <summary>
        /// A null value only unchecks the picker, so its Value keeps the previous date.
        /// BuildFromEditor ignores that date because it reads Value only when the picker is
        /// Checked.
        /// </summary>
        private static void SetDate(DateTimePicker picker, DateTime? value)
        {
            if (value.HasValue)
            {
                picker.Value = value.Value;
                picker.Checked = true;
            }
            else
            {
                picker.Checked = false;
            }
        }

        private void BtnNew_Click(object sender, EventArgs e)
        {
            grid.ClearSelection();
            ClearEditor();
            lblStatus.Text = "New task – fill in the details, then Save.";
            txtTitle.Focus();
        }

        /// <summary>
        /// Returns null after prompting when the title is blank, and callers stop there. Dates are
        /// cut to midnight with .Date. The description is kept untrimmed, while the other text
        /// fields are trimmed.
        /// </summary>
        private TaskItem BuildFromEditor()
        {
            string title = txtTitle.Text.Trim();
            if (string.IsNullOrEmpty(title))
            {
                MessageBox.Show("Please enter a task title.", "Tasks", MessageBoxButtons.OK, MessageBoxIcon.Information);
                txtTitle.Focus();
                return null;
            }

            return new TaskItem
            {
                TaskId = _currentId,
                Title = title,
                Priority = cboPriority.SelectedItem as string ?? "Normal",
                Status = cboStatus.SelectedItem as string ?? "Pending",
                AssignedTo = txtAssigned.Text.Trim(),
                LinkedCase = txtLinkedCase.Text.Trim(),
                DueDate = dtpDue.Checked ? (DateTime?)dtpDue.Value.Date : null,
                CompletedDate = dtpCompleted.Checked ? (DateTime?)dtpCompleted.Value.Date : null,
                Description = rtbDescription.Text
            };
        }

        private void BtnSave_Click(object sender, EventArgs e)
        {
            var item = BuildFromEditor();
            if (item == null) return;
            Save(item, "Saved task: " + item.Title, "Updated task: " + item.Title);
        }

        /// <summary>
        /// An existing completed date is kept; today is used only when none is set. The editor is
        /// updated under _loading so it shows what is being saved.
        /// </summary>
        private void BtnComplete_Click(object sender, EventArgs e)
        {
            var item = BuildFromEditor();
            if (item == null) return;
            item.Status = "Completed";
            if (item.CompletedDate == null) item.CompletedDate = DateTime.Today;

            _loading = true;
            cboStatus.SelectedItem = "Completed";
            SetDate(dtpCompleted, item.CompletedDate);
            _loading = false;

            Save(item, "Completed task: " + item.Title, "Completed task: " + item.Title);
        }

        /// <summary>
        /// After a successful write the list is reloaded and re-filtered, then the saved task is
        /// reselected. Inserts reselect by the id the repository returned. On failure the editor
        /// and _currentId are left as they were, so the user can retry.
        /// </summary>
        private void Save(TaskItem item, string insertMessage, string updateMessage)
        {
            try
            {
                if (_currentId == 0)
                {
                    _currentId = _repository.Insert(item);
                    lblStatus.Text = insertMessage;
                }
                else
                {
                    _repository.Update(item);
                    lblStatus.Text = updateMessage;
                }

                LoadTasks();
                ApplyFilter();
                SelectRowById(_currentId);
                btnDelete.Enabled = true;
            }
            catch (Exception ex)
            {
                _logger.Log(ex, nameof(TasksForm));
                MessageBox.Show("Unable to save the task.", "Tasks", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// The confirmation defaults to No (Button2). The title shown is the editor's current text,
        /// which may include unsaved edits.
        /// </summary>
        private void BtnDelete_Click(object sender, EventArgs e)
        {
            if (_currentId == 0) return;

            string title = txtTitle.Text.Trim();
            var confirm = MessageBox.Show("Delete task '" + title + "'?\n\nThis action cannot be undone.",
                "Delete", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
            if (confirm != DialogResult.Yes) return;

            try
            {
                _repository.Delete(_currentId);
                // ClearEditor runs before the reload so _currentId is already 0 and PopulateGrid
                // does not try to reselect the deleted row.
                ClearEditor();
                LoadTasks();
                ApplyFilter();
                lblStatus.Text = "Deleted task '" + title + "'.";
            }
            catch (Exception ex)
            {
                _logger.Log(ex, nameof(TasksForm));
                MessageBox.Show("Unable to delete the task.", "Tasks", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Case-insensitive substring test used by the search filter.
        /// </summary>
        private static bool Contains(string source, string term)
        {
            return source.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Docked controls added later are docked first. Adding headerPanel last puts it at the
        /// very top, with summary and toolbar stacked below it and the status bar at the bottom,
        /// and adding grid last in bodyPanel puts it at the left edge, then the splitter, with the
        /// editor filling the rest. The splitter keeps the grid at least 280 wide and leaves at
        /// least 360 for the editor. In the editor table, fixed 95-pixel label columns sit beside
        /// input columns that split the remaining width 55/45.
        /// </summary>
        private void InitializeComponent()
        {
        this.components = new System.ComponentModel.Container();
        this.SuspendLayout();
        //
        // headerPanel
        //
        headerPanel = new System.Windows.Forms.Panel {
        Dock = System.Windows.Forms.DockStyle.Top, Height = 64,
        BackColor = Talromex.Utilities.AppConstants.SidebarDark };
        lblHeading = new System.Windows.Forms.Label {
        Text = "✔  Tasks", Dock = System.Windows.Forms.DockStyle.Top, Height = 36,
        ForeColor = Talromex.Utilities.AppConstants.White,
        Font = new System.Drawing.Font("Segoe UI", 15f, System.Drawing.FontStyle.Bold),
        Padding = new System.Windows.Forms.Padding(18, 8, 0, 0) };
        lblSubHeading = new System.Windows.Forms.Label {
        Text = "Manage to-dos, assignments and deadlines for your practice.",
        Dock = System.Windows.Forms.DockStyle.Top, Height = 24,
        ForeColor = Talromex.Utilities.AppConstants.SidebarText,
        Font = new System.Drawing.Font("Segoe UI", 8.5f),
        Padding = new System.Windows.Forms.Padding(20, 0, 0, 0) };
        headerPanel.Controls.Add(lblSubHeading);
        headerPanel.Controls.Add(lblHeading);
        //
        // summaryPanel
        //
        summaryPanel = new System.Windows.Forms.Panel {
        Dock = System.Windows.Forms.DockStyle.Top, Height = 92,
        BackColor = Talromex.Utilities.AppConstants.ContentBg,
        Padding = new System.Windows.Forms.Padding(12, 12, 12, 4) };
        summaryLayout = new System.Windows.Forms.TableLayoutPanel {
        Dock = System.Windows.Forms.DockStyle.Fill, ColumnCount = 4, RowCount = 1,
        BackColor = Talromex.Utilities.AppConstants.ContentBg };
        for (int i = 0; i < 4; i++) summaryLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
        summaryLayout.Controls.Add(BuildSummaryCard("Total Tasks", Talromex.Utilities.AppConstants.AccentBlue, out lblTotalValue), 0, 0);
        summaryLayout.Controls.Add(BuildSummaryCard("Due Today", Talromex.Utilities.AppConstants.AccentAmber, out lblDueTodayValue), 1, 0);
        summaryLayout.Controls.Add(BuildSummaryCard("Overdue", Talromex.Utilities.AppConstants.AccentRed, out lblOverdueValue), 2, 0);
        summaryLayout.Controls.Add(BuildSummaryCard("Completed", Talromex.Utilities.AppConstants.AccentGreen, out lblCompletedValue), 3, 0);

        summaryPanel.Controls.Add(summaryLayout);
        //
        // toolbarPanel
        //
        toolbarPanel = new System.Windows.Forms.Panel {
        Dock = System.Windows.Forms.DockStyle.Top, Height = 52,
        BackColor = Talromex.Utilities.AppConstants.ContentBg,
        Padding = new System.Windows.Forms.Padding(12, 4, 12, 8) };
        searchBox = new System.Windows.Forms.Panel {
        Location = new System.Drawing.Point(12, 8), Size = new System.Drawing.Size(260, 34),
        BackColor = Talromex.Utilities.AppConstants.White,
        BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle,
        Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left))) };
        lblSearchIcon = new System.Windows.Forms.Label {
        Text = "🔍", Dock = System.Windows.Forms.DockStyle.Left, Width = 32,
        Font = new System.Drawing.Font("Segoe UI Emoji", 10f),
        ForeColor = Talromex.Utilities.AppConstants.TextMuted,
        TextAlign = System.Drawing.ContentAlignment.MiddleCenter,
        BackColor = Talromex.Utilities.AppConstants.White };
        txtSearch = new System.Windows.Forms.TextBox {
        Dock = System.Windows.Forms.DockStyle.Fill,
        BorderStyle = System.Windows.Forms.BorderStyle.None,
        Font = new System.Drawing.Font("Segoe UI", 11f),
        BackColor = Talromex.Utilities.AppConstants.White };
        Talromex.Utilities.WinFormsCompat.SetPlaceholder(txtSearch, "Search title, case or assignee…", true);
        txtSearch.TextChanged += new System.EventHandler(Filter_Changed);
        var searchTextHost = new System.Windows.Forms.Panel {
        Dock = System.Windows.Forms.DockStyle.Fill,
        Padding = new System.Windows.Forms.Padding(0, 6, 8, 0),
        BackColor = Talromex.Utilities.AppConstants.White };
        searchTextHost.Controls.Add(txtSearch);
        searchBox.Controls.Add(searchTextHost);
        searchBox.Controls.Add(lblSearchIcon);
        cboFilterPriority = new System.Windows.Forms.ComboBox {
        Location = new System.Drawing.Point(284, 8), Size = new System.Drawing.Size(150, 34),
        DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList,
        FlatStyle = System.Windows.Forms.FlatStyle.Flat,
        Font = new System.Drawing.Font("Segoe UI", 10f),
        Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left))) };
        cboFilterPriority.SelectedIndexChanged += new System.EventHandler(Filter_Changed);
        cboFilterStatus = new System.Windows.Forms.ComboBox {
        Location = new System.Drawing.Point(442, 8), Size = new System.Drawing.Size(160, 34),
        DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList,
        FlatStyle = System.Windows.Forms.FlatStyle.Flat,
        Font = new System.Drawing.Font("Segoe UI", 10f),
        Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left))) };
        cboFilterStatus.SelectedIndexChanged += new System.EventHandler(Filter_Changed);

        var actionPanel = new System.Windows.Forms.FlowLayoutPanel {
        Dock = System.Windows.Forms.DockStyle.Right,
        FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft,
        WrapContents = false, AutoSize = true,
        BackColor = Talromex.Utilities.AppConstants.ContentBg,
        Padding = new System.Windows.Forms.Padding(0, 2, 0, 0) };
        btnDelete = Talromex.Utilities.UiTheme.CreateSecondaryButton("🗑  Delete", 100);
        btnDelete.BackColor = Talromex.Utilities.AppConstants.AccentRed;
        btnDelete.Enabled = false;
        btnDelete.Click += new System.EventHandler(BtnDelete_Click);
        btnComplete = Talromex.Utilities.UiTheme.CreateSecondaryButton("✓  Complete", 120);
        btnComplete.BackColor = Talromex.Utilities.AppConstants.AccentGreen;
        btnComplete.Enabled = false;
        btnComplete.Click += new System.EventHandler(BtnComplete_Click);
        btnSave = Talromex.Utilities.UiTheme.CreatePrimaryButton("💾  Save", 100);
        btnSave.Click += new System.EventHandler(BtnSave_Click);
        btnNew = Talromex.Utilities.UiTheme.CreateSecondaryButton("➕  New Task", 120);
        btnNew.Click += new System.EventHandler(BtnNew_Click);

        actionPanel.Controls.Add(btnDelete);
        actionPanel.Controls.Add(btnComplete);
        actionPanel.Controls.Add(btnSave);
        actionPanel.Controls.Add(btnNew);

        toolbarPanel.Controls.Add(searchBox);
        toolbarPanel.Controls.Add(cboFilterPriority);
        toolbarPanel.Controls.Add(cboFilterStatus);
        toolbarPanel.Controls.Add(actionPanel);
        //
        // grid
        //
        grid = new System.Windows.Forms.DataGridView {
        Dock = System.Windows.Forms.DockStyle.Left, Width = 430,
        BackgroundColor = Talromex.Utilities.AppConstants.ContentBg,
        BorderStyle = System.Windows.Forms.BorderStyle.None,
        ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false,
        AllowUserToResizeRows = false, RowHeadersVisible = false, MultiSelect = false,
        SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect,
        AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill,
        ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing,
        ColumnHeadersHeight = 32, EnableHeadersVisualStyles = false,
        GridColor = Talromex.Utilities.AppConstants.CardBorder,
        Font = new System.Drawing.Font("Segoe UI", 9f) };
        grid.ColumnHeadersDefaultCellStyle.BackColor = Talromex.Utilities.AppConstants.SidebarDark;
        grid.ColumnHeadersDefaultCellStyle.ForeColor = Talromex.Utilities.AppConstants.White;
        grid.ColumnHeadersDefaultCellStyle.Font = new System.Drawing.Font("Segoe UI", 9f, System.Drawing.FontStyle.Bold);
        grid.ColumnHeadersDefaultCellStyle.Padding = new System.Windows.Forms.Padding(6, 0, 4, 0);
        grid.DefaultCellStyle.BackColor = Talromex.Utilities.AppConstants.White;
        grid.DefaultCellStyle.SelectionBackColor = Talromex.Utilities.AppConstants.SidebarSelected;
        grid.DefaultCellStyle.SelectionForeColor = Talromex.Utilities.AppConstants.White;
        grid.DefaultCellStyle.Padding = new System.Windows.Forms.Padding(6, 2, 4, 2);
        grid.AlternatingRowsDefaultCellStyle.BackColor = System.Drawing.Color.FromArgb(247, 249, 252);
        grid.RowTemplate.Height = 30;
        grid.SelectionChanged += new System.EventHandler(Grid_SelectionChanged);
        //
        // splitter
        //
        splitter = new System.Windows.Forms.Splitter {
        Dock = System.Windows.Forms.DockStyle.Left, Width = 6,
        BackColor = Talromex.Utilities.AppConstants.ContentBg,
        MinExtra = 360, MinSize = 280 };
        //
        // editorPanel
        //
        editorPanel = new System.Windows.Forms.Panel {
        Dock = System.Windows.Forms.DockStyle.Fill,
        BackColor = Talromex.Utilities.AppConstants.ContentBg,
        Padding = new System.Windows.Forms.Padding(12, 8, 12, 8) };
        editorFields = new System.Windows.Forms.TableLayoutPanel {
        Dock = System.Windows.Forms.DockStyle.Top, Height = 122,
        ColumnCount = 4, RowCount = 3,
        BackColor = Talromex.Utilities.AppConstants.White,
        Padding = new System.Windows.Forms.Padding(12, 10, 12, 6) };
        editorFields.Paint += new System.Windows.Forms.PaintEventHandler(
            (_, e) => { using var pen = new Pen(Talromex.Utilities.AppConstants.CardBorder); e.Graphics.DrawRectangle(pen, 0, 0, editorFields.Width - 1, editorFields.Height - 1); });
        editorFields.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 95F));
        editorFields.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 55F));
        editorFields.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 95F));
        editorFields.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 45F));
        for (int r = 0; r < 3; r++) editorFields.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 34F));

        txtTitle = MakeInput(); cboPriority = MakeCombo(); cboStatus = MakeCombo();
        txtAssigned = MakeInput(); txtLinkedCase = MakeInput();
        dtpDue = MakeDate(); dtpCompleted = MakeDate();

        editorFields.Controls.Add(FieldLabel("Title"), 0, 0);
        editorFields.Controls.Add(txtTitle, 1, 0);
        editorFields.SetColumnSpan(txtTitle, 3);
        editorFields.Controls.Add(FieldLabel("Priority"), 0, 1);
        editorFields.Controls.Add(cboPriority, 1, 1);
        editorFields.Controls.Add(FieldLabel("Status"), 2, 1);
        editorFields.Controls.Add(cboStatus, 3, 1);
        editorFields.Controls.Add(FieldLabel("Assigned To"), 0, 2);
        editorFields.Controls.Add(txtAssigned, 1, 2);
        editorFields.Controls.Add(FieldLabel("Linked Case"), 2, 2);
        editorFields.Controls.Add(txtLinkedCase, 3, 2);

        var dateRow = new System.Windows.Forms.TableLayoutPanel {
        Dock = System.Windows.Forms.DockStyle.Top, Height = 38,
        ColumnCount = 4, RowCount = 1,
        BackColor = Talromex.Utilities.AppConstants.ContentBg,
        Padding = new System.Windows.Forms.Padding(0, 4, 0, 2) };
        dateRow.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 95F));
        dateRow.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 55F));
        dateRow.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 95F));
        dateRow.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 45F));
        dateRow.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 32F));
        dateRow.Controls.Add(FieldLabel("Due Date", Talromex.Utilities.AppConstants.ContentBg), 0, 0);
        dateRow.Controls.Add(dtpDue, 1, 0);
        dateRow.Controls.Add(FieldLabel("Completed", Talromex.Utilities.AppConstants.ContentBg), 2, 0);
        dateRow.Controls.Add(dtpCompleted, 3, 0);

        lblBody = new System.Windows.Forms.Label {
        Text = "Description", Dock = System.Windows.Forms.DockStyle.Top, Height = 24,
        Font = new System.Drawing.Font("Segoe UI Semibold", 9.5f, System.Drawing.FontStyle.Bold),
        ForeColor = Talromex.Utilities.AppConstants.TextDark,
        TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
        Padding = new System.Windows.Forms.Padding(2, 4, 0, 0),
        BackColor = Talromex.Utilities.AppConstants.ContentBg };
        rtbDescription = new System.Windows.Forms.RichTextBox {
        Dock = System.Windows.Forms.DockStyle.Fill,
        BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle,
        BackColor = Talromex.Utilities.AppConstants.White,
        Font = new System.Drawing.Font("Segoe UI", 10.5f),
        AcceptsTab = true, HideSelection = false };

        editorPanel.Controls.Add(rtbDescription);
        editorPanel.Controls.Add(lblBody);
        editorPanel.Controls.Add(dateRow);
        editorPanel.Controls.Add(editorFields);
        //
        // bodyPanel
        //
        bodyPanel = new System.Windows.Forms.Panel {
        Dock = System.Windows.Forms.DockStyle.Fill,
        BackColor = Talromex.Utilities.AppConstants.ContentBg,
        Padding = new System.Windows.Forms.Padding(12, 4, 12, 4) };
        bodyPanel.Controls.Add(editorPanel);
        bodyPanel.Controls.Add(splitter);
        bodyPanel.Controls.Add(grid);
        //
        // statusBar
        //
        statusBar = new System.Windows.Forms.Panel {
        Dock = System.Windows.Forms.DockStyle.Bottom, Height = 26,
        BackColor = Talromex.Utilities.AppConstants.SidebarDark };
        lblStatus = new System.Windows.Forms.Label {
        Dock = System.Windows.Forms.DockStyle.Fill, Text = "Ready.",
        ForeColor = Talromex.Utilities.AppConstants.SidebarText,
        Font = new System.Drawing.Font("Segoe UI", 8.5f),
        TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
        Padding = new System.Windows.Forms.Padding(12, 0, 0, 0) };
        statusBar.Controls.Add(lblStatus);

        this.Controls.Add(bodyPanel);
        this.Controls.Add(toolbarPanel);
        this.Controls.Add(summaryPanel);
        this.Controls.Add(statusBar);
        this.Controls.Add(headerPanel);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.BackColor = Talromex.Utilities.AppConstants.ContentBg;
        this.Text = "Tasks  -  TALROMEX";
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        this.MinimumSize = new System.Drawing.Size(1000, 640);
        this.Size = new System.Drawing.Size(1180, 760);
        this.Load += new System.EventHandler(this.TasksForm_Load);
        this.ResumeLayout(true);
        }

        #region Designer helpers

        private static TextBox MakeInput()
        {
            var t = Talromex.Utilities.UiTheme.CreateStyledTextBox(false);
            t.Dock = System.Windows.Forms.DockStyle.Fill;
            t.Margin = new System.Windows.Forms.Padding(0, 2, 10, 4);
            return t;
        }

        /// <summary>
        /// Both callers use the default DropDownList style, so only listed priority and status
        /// values can be picked.
        /// </summary>
        private static ComboBox MakeCombo(System.Windows.Forms.ComboBoxStyle style = System.Windows.Forms.ComboBoxStyle.DropDownList) =>
            new System.Windows.Forms.ComboBox {
        Dock = System.Windows.Forms.DockStyle.Fill, DropDownStyle = style,
        FlatStyle = System.Windows.Forms.FlatStyle.Flat,
        Font = new System.Drawing.Font("Segoe UI", 9.5f),
        Margin = new System.Windows.Forms.Padding(0, 2, 10, 4) };

        private static DateTimePicker MakeDate() => new System.Windows.Forms.DateTimePicker {
        Dock = System.Windows.Forms.DockStyle.Fill, Format = System.Windows.Forms.DateTimePickerFormat.Short,
        ShowCheckBox = true, Checked = false,
        Font = new System.Drawing.Font("Segoe UI", 9.5f),
        Margin = new System.Windows.Forms.Padding(0, 2, 10, 4) };

        /// <summary>
        /// The default white background matches the white editorFields table; the date row passes
        /// ContentBg instead.
        /// </summary>
        private static Label FieldLabel(string text) => FieldLabel(text, Talromex.Utilities.AppConstants.White);

        private static Label FieldLabel(string text, Color back) => new System.Windows.Forms.Label {
        Text = text, Dock = System.Windows.Forms.DockStyle.Fill,
        Font = new System.Drawing.Font("Segoe UI Semibold", 9.5f, System.Drawing.FontStyle.Bold),
        ForeColor = Talromex.Utilities.AppConstants.DarkBlue,
        TextAlign = System.Drawing.ContentAlignment.MiddleLeft, BackColor = back };

        /// <summary>
        /// Returns the card and hands back its large value label through valueLabel, which
        /// UpdateSummary later fills. The border is drawn at Width-1 and Height-1 so its right and
        /// bottom edges fall inside the card. Because the stripe is added last, it docks first at
        /// the left, with the value label and then the caption stacked at the top beside it.
        /// </summary>
        private static Panel BuildSummaryCard(string caption, Color accent, out Label valueLabel)
        {
            var card = new System.Windows.Forms.Panel {
                Dock = System.Windows.Forms.DockStyle.Fill,
                Margin = new System.Windows.Forms.Padding(6),
                BackColor = Talromex.Utilities.AppConstants.White };
            card.Paint += new System.Windows.Forms.PaintEventHandler(
                (_, e) => { using var pen = new Pen(Talromex.Utilities.AppConstants.CardBorder); e.Graphics.DrawRectangle(pen, 0, 0, card.Width - 1, card.Height - 1); });
            var stripe = new System.Windows.Forms.Panel { Dock = System.Windows.Forms.DockStyle.Left, Width = 5, BackColor = accent };
            valueLabel = new System.Windows.Forms.Label {
                Text = "0", Dock = System.Windows.Forms.DockStyle.Top, Height = 34,
                Font = new System.Drawing.Font("Segoe UI", 18f, System.Drawing.FontStyle.Bold),
                ForeColor = Talromex.Utilities.AppConstants.TextDark,
                TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
                Padding = new System.Windows.Forms.Padding(14, 4, 0, 0) };
            var caption2 = new System.Windows.Forms.Label {
                Text = caption, Dock = System.Windows.Forms.DockStyle.Top, Height = 20,
                Font = new System.Drawing.Font("Segoe UI", 8.5f), ForeColor = Talromex.Utilities.AppConstants.TextMuted,
                TextAlign = System.Drawing.ContentAlignment.MiddleLeft, Padding = new System.Windows.Forms.Padding(16, 0, 0, 0) };
            card.Controls.Add(caption2);
            card.Controls.Add(valueLabel);
            card.Controls.Add(stripe);
            return card;
        }
        #endregion
        #endregion
    }
}
