/*
 * Keeps a cached list of invoices from the repository and drives a grid, a four-card money summary
 * and a single editor from it. Every reload, whether after loading, saving or deleting, refills
 * the cache, recomputes the summary and reapplies the search and status filter before reselecting
 * the edited invoice. The _currentId field ties the editor to a grid row: 0 means a new invoice
 * and makes Save insert; any other value makes Save update and tells the grid which row to
 * reselect. The _loading flag is raised while code changes controls, so selection and text-change
 * handlers ignore changes the code makes itself.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Talromex.Models;
using Talromex.Repositories;
using Talromex.Services;
using Talromex.Utilities;

namespace Talromex.Forms
{
    /// <summary>
    /// Fees & Billing – a modern two-pane page used to raise invoices, record
    /// payments, and track outstanding dues. The left grid lists every
    /// invoice with a live status colour and a financial summary strip sits
    /// above it; selecting a row opens the editor on the right where the user
    /// can edit, save or delete that invoice, or start a fresh one with
    /// "New Invoice".
    /// The form talks to the database only through <see cref="IInvoiceRepository"/>.
    /// </summary>
    public class FeesBillingForm : BaseForm
    {
        private readonly IInvoiceRepository _repository;
        private readonly IExceptionLogger _logger;
        /// <summary>
        /// Every invoice from the last successful GetAll. UpdateSummary, ApplyFilter and
        /// BtnSave_Click all read this list, and it is left empty if loading fails.
        /// </summary>
        private readonly List<InvoiceItem> _all = new List<InvoiceItem>();
        /// <summary>
        /// Also decides whether BtnSave_Click inserts or updates, and which row PopulateGrid tries
        /// to reselect after a refill.
        /// </summary>
        private int _currentId;          // 0 = creating a new invoice
        /// <summary>
        /// Set while code fills the grid or editor, so Grid_SelectionChanged, Filter_Changed and
        /// Amount_Changed return without acting.
        /// </summary>
        private bool _loading;           // guards against re-entrant event handlers

        /// <summary>
        /// Feeds both the editor's status box and the filter box. LoadIntoEditor falls back to
        /// Draft for any stored status not in this list.
        /// </summary>
        private static readonly string[] Statuses = { "Draft", "Sent", "Partial", "Paid", "Cancelled" };
        /// <summary>
        /// Weights are relative FillWeight shares of the grid width: Client gets 170 of the 550
        /// total, about 31%. The order must match the Rows.Add arguments in PopulateGrid and the
        /// hard-coded cell indices 2, 3 and 4.
        /// </summary>
        private static readonly (string Caption, int Weight)[] GridColumns =
        {
            ("Invoice No", 110), ("Client", 170), ("Amount", 90), ("Balance", 90), ("Status", 90)
        };

        public FeesBillingForm(IInvoiceRepository repository, IExceptionLogger logger)
        {
            _repository = repository;
            _logger = logger;
            InitializeComponent();
            BuildColumns();
        }

        private void FeesBillingForm_Load(object sender, EventArgs e)
        {
            // The filter box gets "All Statuses" at index 0 and two computed filters after the
            // real statuses. ApplyFilter recognises these by their exact text.
            cboStatus.Items.AddRange(Statuses);
            cboFilterStatus.Items.Add("All Statuses");
            cboFilterStatus.Items.AddRange(Statuses);
            cboFilterStatus.Items.Add("Outstanding");
            cboFilterStatus.Items.Add("Overdue");
            // Setting the index raises SelectedIndexChanged, so Filter_Changed runs once against
            // the still-empty cache. The explicit ApplyFilter below fills the grid after loading.
            cboFilterStatus.SelectedIndex = 0;
            LoadInvoices();
            ApplyFilter();
            // _currentId is still 0 when the grid is first filled, so no row is reselected. The
            // editor is then reset to a blank invoice before the first row is highlighted.
            ClearEditor();
            if (grid.Rows.Count > 0) grid.Rows[0].Selected = true;
        }

        // ---------------------------------------------------------------
        // Columns
        // ---------------------------------------------------------------
        private void BuildColumns()
        {
            grid.Columns.Clear();
            foreach (var (caption, weight) in GridColumns)
                grid.Columns.Add(new DataGridViewTextBoxColumn
                {
                    HeaderText = caption,
                    AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill,
                    FillWeight = weight,
                    SortMode = DataGridViewColumnSortMode.NotSortable
                });
            // Indices 2 and 3 are the Amount and Balance columns, so the money values line up on
            // the right.
            grid.Columns[2].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            grid.Columns[3].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
        }

        // ---------------------------------------------------------------
        // Data
        // ---------------------------------------------------------------
        private void LoadInvoices()
        {
            _all.Clear();
            // On failure the cache stays empty and the summary below shows zero totals rather than
            // stale ones.
            try { _all.AddRange(_repository.GetAll()); }
            catch (Exception ex) { _logger.Log(ex, nameof(FeesBillingForm)); lblStatus.Text = "Unable to load invoices."; }
            UpdateSummary();
        }

        private void UpdateSummary()
        {
            // Cancelled invoices are left out of billed, collected and outstanding. The overdue
            // total instead sums the balance of every item whose IsOverdue is set.
            var active = _all.Where(i => !i.IsCancelled).ToList();
            decimal billed = active.Sum(i => i.Amount);
            decimal collected = active.Sum(i => i.PaidAmount);
            decimal outstanding = active.Sum(i => i.Balance);
            decimal overdue = _all.Where(i => i.IsOverdue).Sum(i => i.Balance);

            lblBilledValue.Text = Money(billed);
            lblCollectedValue.Text = Money(collected);
            lblOutstandingValue.Text = Money(outstanding);
            lblOverdueValue.Text = Money(overdue);
        }

        /// <summary>
        /// Shared by the search box and the filter box. It is skipped while _loading is set.
        /// </summary>
        private void Filter_Changed(object sender, EventArgs e) { if (!_loading) ApplyFilter(); }

        private void ApplyFilter()
        {
            string term = txtSearch.Text.Trim();
            // Falls back to no filtering if nothing is selected.
            string status = cboFilterStatus.SelectedItem as string ?? "All Statuses";

            var filtered = _all.Where(i =>
            {
                // "Outstanding" means money still owed on an invoice that is not cancelled. Any
                // real status is compared case-insensitively, so "paid" matches "Paid".
                bool statusMatch = status switch
                {
                    "All Statuses" => true,
                    "Outstanding" => i.Balance > 0 && !i.IsCancelled,
                    "Overdue" => i.IsOverdue,
                    _ => string.Equals(i.Status, status, StringComparison.OrdinalIgnoreCase)
                };
                // The search is a case-insensitive substring match over four fields. For example,
                // "smi" matches a client named Smith, and an empty or blank search matches
                // everything.
                bool searchMatch = string.IsNullOrEmpty(term) ||
                                   Contains(i.InvoiceNo, term) ||
                                   Contains(i.ClientName, term) ||
                                   Contains(i.LinkedCase, term) ||
                                   Contains(i.Description, term);
                return statusMatch && searchMatch;
            }).ToList();

            PopulateGrid(filtered);
            lblStatus.Text = filtered.Count == 0
                ? "No invoices match the current filter."
                : $"Showing {filtered.Count:N0} of {_all.Count:N0} invoice(s).";
        }

        /// <summary>
        /// Rebuilds all rows from the given list. The row's Tag keeps the InvoiceItem, which
        /// GetSelected and SelectRowById read back.
        /// </summary>
        private void PopulateGrid(IReadOnlyList<InvoiceItem> items)
        {
            // Clearing and adding rows changes the selection. The flag stops each change from
            // loading a row into the editor.
            _loading = true;
            grid.SuspendLayout();
            grid.Rows.Clear();
            foreach (var item in items)
            {
                int idx = grid.Rows.Add(item.InvoiceNo, item.ClientName, Money(item.Amount), Money(item.Balance), item.Status);
                var row = grid.Rows[idx];
                row.Tag = item;
                var statusCell = row.Cells[4];
                statusCell.Style.ForeColor = StatusColor(item);
                statusCell.Style.Font = UiTheme.BoldCellFont;
                // Only money still owed is coloured: red when overdue, amber otherwise. Paid and
                // cancelled balances keep the default colour.
                if (item.Balance > 0 && !item.IsCancelled)
                    row.Cells[3].Style.ForeColor = item.IsOverdue ? AppConstants.AccentRed : AppConstants.AccentAmber;
            }
            grid.ClearSelection();
            grid.ResumeLayout();
            _loading = false;
            // Restores the row being edited after a refill. If the filter hides it, nothing is
            // selected and the editor keeps its contents.
            if (_currentId != 0) SelectRowById(_currentId);
        }

        private static Color StatusColor(InvoiceItem i)
        {
            // Overdue wins over the stored status, so a "Sent" invoice past due shows red.
            if (i.IsOverdue) return AppConstants.AccentRed;
            return i.Status switch
            {
                "Draft" => AppConstants.TextMuted,
                "Sent" => AppConstants.AccentBlue,
                "Partial" => AppConstants.AccentAmber,
                "Paid" => AppConstants.AccentGreen,
                "Cancelled" => AppConstants.TextMuted,
                _ => AppConstants.TextDark
            };
        }

        private void SelectRowById(int invoiceId)
        {
            foreach (DataGridViewRow row in grid.Rows)
            {
                if (row.Tag is InvoiceItem item && item.InvoiceId == invoiceId)
                {
                    // Moving CurrentCell changes CurrentRow, which GetSelected reads. The flag
                    // keeps that move from reloading the editor.
                    _loading = true;
                    row.Selected = true;
                    grid.CurrentCell = row.Cells[0];
                    _loading = false;
                    return;
                }
            }
        }

        /// <summary>
        /// Uses the current row rather than the selected rows, so the two can differ after
        /// ClearSelection.
        /// </summary>
        private InvoiceItem? GetSelected() => grid.CurrentRow?.Tag as InvoiceItem;

        private void Grid_SelectionChanged(object sender, EventArgs e)
        {
            if (_loading) return;
            if (GetSelected() is InvoiceItem item) LoadIntoEditor(item);
        }

        // ---------------------------------------------------------------
        // Editor
        // ---------------------------------------------------------------
        private void LoadIntoEditor(InvoiceItem item)
        {
            // Filling the amount boxes would otherwise fire Amount_Changed once per box. The
            // balance is computed once after the flag drops.
            _loading = true;
            _currentId = item.InvoiceId;
            txtInvoiceNo.Text = item.InvoiceNo;
            cboStatus.SelectedItem = Statuses.Contains(item.Status) ? item.Status : "Draft";
            txtClient.Text = item.ClientName;
            txtLinkedCase.Text = item.LinkedCase;
            SetDate(dtpInvoice, item.InvoiceDate);
            SetDate(dtpDue, item.DueDate);
            // The invariant "0.##" format writes 1250.50 as "1250.5" and 1250 as "1250", which
            // ParseAmount reads back unchanged.
            txtAmount.Text = item.Amount.ToString("0.##", CultureInfo.InvariantCulture);
            txtPaid.Text = item.PaidAmount.ToString("0.##", CultureInfo.InvariantCulture);
            // The box shows Notes, or Description when there are no notes. BtnSave_Click uses the
            // same test to decide which field the box's text goes back into.
            rtbNotes.Text = string.IsNullOrEmpty(item.Notes) ? item.Description : item.Notes;
            _loading = false;
            UpdateBalance();
            btnDelete.Enabled = true;
            lblStatus.Text = "Editing invoice: " + item.InvoiceNo;
        }

        private void ClearEditor()
        {
            _loading = true;
            _currentId = 0;
            // If the repository cannot supply a number, the box is left empty and Save asks the
            // user to type one.
            txtInvoiceNo.Text = SafeNextInvoiceNo();
            cboStatus.SelectedItem = "Draft";
            txtClient.Text = string.Empty;
            txtLinkedCase.Text = string.Empty;
            SetDate(dtpInvoice, DateTime.Today);
            // The default due date is 15 days after the invoice date.
            SetDate(dtpDue, DateTime.Today.AddDays(15));
            txtAmount.Text = "0";
            txtPaid.Text = "0";
            rtbNotes.Text = string.Empty;
            _loading = false;
            UpdateBalance();
            btnDelete.Enabled = false;
        }

        private string SafeNextInvoiceNo()
        {
            try { return _repository.NextInvoiceNo(); }
            catch (Exception ex) { _logger.Log(ex, nameof(FeesBillingForm)); return string.Empty; }
        }

        private void Amount_Changed(object sender, EventArgs e) { if (!_loading) UpdateBalance(); }

        private void UpdateBalance()
        {
            decimal amount = ParseAmount(txtAmount.Text);
            decimal paid = ParseAmount(txtPaid.Text);
            // The balance is clamped at zero for display. For example, amount 1000 and paid 1200
            // show ₹0 in green; Save rejects that pair separately.
            decimal balance = Math.Max(0, amount - paid);
            txtBalance.Text = Money(balance);
            txtBalance.ForeColor = balance > 0 ? AppConstants.AccentAmber : AppConstants.AccentGreen;
        }

        private static void SetDate(DateTimePicker picker, DateTime? value)
        {
            // An unchecked picker stands for "no date". BtnSave_Click reads Checked to decide
            // whether to store null.
            if (value.HasValue) { picker.Value = value.Value; picker.Checked = true; }
            else { picker.Checked = false; }
        }

        // ---------------------------------------------------------------
        // Actions
        // ---------------------------------------------------------------
        private void BtnNew_Click(object sender, EventArgs e)
        {
            // The selection is cleared first so that anything the selection change loads is then
            // replaced by the blank invoice from ClearEditor.
            grid.ClearSelection();
            ClearEditor();
            lblStatus.Text = "New invoice – fill in the details, then Save.";
            txtClient.Focus();
        }

        private void BtnSave_Click(object sender, EventArgs e)
        {
            string invoiceNo = txtInvoiceNo.Text.Trim();
            if (string.IsNullOrEmpty(invoiceNo))
            {
                MessageBox.Show("Please enter an invoice number.", "Fees & Billing", MessageBoxButtons.OK, MessageBoxIcon.Information);
                txtInvoiceNo.Focus();
                return;
            }

            string client = txtClient.Text.Trim();
            if (string.IsNullOrEmpty(client))
            {
                MessageBox.Show("Please enter the client name.", "Fees & Billing", MessageBoxButtons.OK, MessageBoxIcon.Information);
                txtClient.Focus();
                return;
            }

            // ParseAmount turns text it cannot read, and negative values, into 0. For example,
            // "-50" is treated as nothing paid.
            decimal amount = ParseAmount(txtAmount.Text);
            decimal paid = ParseAmount(txtPaid.Text);
            if (paid > amount)
            {
                MessageBox.Show("Paid amount cannot exceed the invoice amount.", "Fees & Billing", MessageBoxButtons.OK, MessageBoxIcon.Information);
                txtPaid.Focus();
                return;
            }

            // InvoiceId is 0 for a new invoice. The Insert or Update branch below is chosen by the
            // same _currentId. An edited invoice keeps its stored description; the box holds it
            // only when the invoice has no notes (see LoadIntoEditor), and then edits it.
            var stored = _all.FirstOrDefault(i => i.InvoiceId == _currentId);
            // True only for an existing invoice whose notes are empty and whose description is
            // not. In that case the box's text is saved as the description and Notes stays empty.
            bool boxIsDescription = stored != null && string.IsNullOrEmpty(stored.Notes) && !string.IsNullOrEmpty(stored.Description);
            var model = new InvoiceItem
            {
                InvoiceId = _currentId,
                InvoiceNo = invoiceNo,
                ClientName = client,
                LinkedCase = txtLinkedCase.Text.Trim(),
                Description = boxIsDescription ? rtbNotes.Text : stored?.Description ?? string.Empty,
                InvoiceDate = dtpInvoice.Checked ? dtpInvoice.Value.Date : (DateTime?)null,
                DueDate = dtpDue.Checked ? dtpDue.Value.Date : (DateTime?)null,
                Amount = amount,
                PaidAmount = paid,
                Status = ResolveStatus(cboStatus.SelectedItem as string ?? "Draft", amount, paid),
                Notes = boxIsDescription ? string.Empty : rtbNotes.Text
            };

            try
            {
                if (_currentId == 0)
                {
                    // The new key is kept, so a second Save updates this invoice and SelectRowById
                    // can find it. If Insert throws, _currentId stays 0.
                    _currentId = _repository.Insert(model);
                    lblStatus.Text = "Saved invoice: " + invoiceNo;
                }
                else
                {
                    _repository.Update(model);
                    lblStatus.Text = "Updated invoice: " + invoiceNo;
                }
                // Reload, refilter and reselect, in that order. The reselect relies on the
                // refreshed rows, and it finds nothing if the filter hides the saved invoice.
                LoadInvoices();
                ApplyFilter();
                SelectRowById(_currentId);
                btnDelete.Enabled = true;
            }
            catch (Exception ex)
            {
                _logger.Log(ex, nameof(FeesBillingForm));
                MessageBox.Show("Unable to save the invoice.", "Fees & Billing", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        // Keeps the status consistent with the payment so "Paid in full" invoices show as Paid.
        private static string ResolveStatus(string chosen, decimal amount, decimal paid)
        {
            // Cancelled always stands, and Draft stands while nothing is paid. Otherwise payment
            // decides: amount 1000 with paid 1000 gives Paid, and paid 400 gives Partial. With
            // nothing paid, the chosen status passes through, so Sent stays Sent.
            if (string.Equals(chosen, "Cancelled", StringComparison.OrdinalIgnoreCase)) return "Cancelled";
            if (string.Equals(chosen, "Draft", StringComparison.OrdinalIgnoreCase) && paid == 0) return "Draft";
            if (amount > 0 && paid >= amount) return "Paid";
            if (paid > 0) return "Partial";
            return chosen;
        }

        private void BtnDelete_Click(object sender, EventArgs e)
        {
            if (_currentId == 0) return;
            string invoiceNo = txtInvoiceNo.Text.Trim();
            // Button2 makes No the default, so pressing Enter does not delete.
            var result = MessageBox.Show($"Delete invoice '{invoiceNo}'?\n\nThis action cannot be undone.",
                "Delete", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
            if (result != DialogResult.Yes) return;

            try
            {
                _repository.Delete(_currentId);
                // The editor is cleared before the reload so _currentId is 0 and PopulateGrid does
                // not try to reselect the removed row.
                ClearEditor();
                LoadInvoices();
                ApplyFilter();
                lblStatus.Text = $"Deleted invoice '{invoiceNo}'.";
            }
            catch (Exception ex)
            {
                _logger.Log(ex, nameof(FeesBillingForm));
                MessageBox.Show("Unable to delete the invoice.", "Fees & Billing", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        // ---------------------------------------------------------------
        // Helpers
        // ---------------------------------------------------------------
        private static decimal ParseAmount(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return 0;
            // The rupee sign and thousands separators are removed first, so "₹1,250.50" becomes
            // "1250.50" and parses as 1250.50. Unparseable text gives 0.
            string cleaned = text.Replace("₹", string.Empty).Replace(",", string.Empty).Trim();
            return decimal.TryParse(cleaned, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal value) ? Math.Max(0, value) : 0;
        }

        /// <summary>
        /// Whole-rupee display with invariant grouping, for example 1234567 becomes "₹1,234,567".
        /// </summary>
        private static string Money(decimal value) => "₹" + value.ToString("N0", CultureInfo.InvariantCulture);

        /// <summary>
        /// Ordinal, case-insensitive match, so "INV" finds "inv-".
        /// </summary>
        private static bool Contains(string source, string term) =>
            source.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0;

        #region Designer code
        /// <summary>
        /// Releases the components container along with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the whole layout in code. For docked siblings, WinForms lays out the last-added
        /// control first, so each container adds its Fill control first and its outermost edge
        /// control last. That is why headerPanel is added last and sits above the summary strip and
        /// toolbar.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.SuspendLayout();

            // ---------- Header ----------
            this.headerPanel = new Panel { Dock = DockStyle.Top, Height = 64, BackColor = AppConstants.SidebarDark };
            this.lblHeading = new Label
            {
                Text = "💳  Fees & Billing",
                Dock = DockStyle.Top,
                Height = 36,
                ForeColor = AppConstants.White,
                Font = new Font("Segoe UI", 15F, FontStyle.Bold),
                Padding = new Padding(18, 8, 0, 0)
            };
            this.lblSubHeading = new Label
            {
                Text = "Raise invoices, record payments and track outstanding dues.",
                Dock = DockStyle.Top,
                Height = 24,
                ForeColor = AppConstants.SidebarText,
                Font = new Font("Segoe UI", 8.5F),
                Padding = new Padding(20, 0, 0, 0)
            };
            this.headerPanel.Controls.Add(this.lblSubHeading);
            this.headerPanel.Controls.Add(this.lblHeading);

            // ---------- Summary cards ----------
            this.summaryPanel = new Panel { Dock = DockStyle.Top, Height = 92, BackColor = AppConstants.ContentBg, Padding = new Padding(12, 12, 12, 4) };
            this.summaryLayout = new TableLayoutPanel
            {
                Dock = DockStyle.Fill, ColumnCount = 4, RowCount = 1, BackColor = AppConstants.ContentBg
            };
            for (int i = 0; i < 4; i++) summaryLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25F));
            summaryLayout.Controls.Add(BuildSummaryCard("Total Billed", AppConstants.AccentBlue, out lblBilledValue), 0, 0);
            summaryLayout.Controls.Add(BuildSummaryCard("Collected", AppConstants.AccentGreen, out lblCollectedValue), 1, 0);
            summaryLayout.Controls.Add(BuildSummaryCard("Outstanding", AppConstants.AccentAmber, out lblOutstandingValue), 2, 0);
            summaryLayout.Controls.Add(BuildSummaryCard("Overdue", AppConstants.AccentRed, out lblOverdueValue), 3, 0);
            this.summaryPanel.Controls.Add(this.summaryLayout);

            // ---------- Toolbar ----------
            this.toolbarPanel = new Panel { Dock = DockStyle.Top, Height = 52, BackColor = AppConstants.ContentBg, Padding = new Padding(12, 4, 12, 8) };

            this.searchBox = new Panel { Location = new Point(12, 8), Size = new Size(280, 34), BackColor = AppConstants.White, BorderStyle = BorderStyle.FixedSingle, Anchor = AnchorStyles.Top | AnchorStyles.Left };
            this.lblSearchIcon = new Label { Text = "🔍", Dock = DockStyle.Left, Width = 32, Font = new Font("Segoe UI Emoji", 10F), ForeColor = AppConstants.TextMuted, TextAlign = ContentAlignment.MiddleCenter, BackColor = AppConstants.White };
            this.txtSearch = new TextBox { Dock = DockStyle.Fill, BorderStyle = BorderStyle.None, Font = new Font("Segoe UI", 11F), BackColor = AppConstants.White };
            WinFormsCompat.SetPlaceholder(this.txtSearch, "Search invoice no, client or case…", true);
            this.txtSearch.TextChanged += new EventHandler(this.Filter_Changed);
            Panel searchInner = new() { Dock = DockStyle.Fill, Padding = new Padding(0, 6, 8, 0), BackColor = AppConstants.White };
            searchInner.Controls.Add(this.txtSearch);
            this.searchBox.Controls.Add(searchInner);
            this.searchBox.Controls.Add(this.lblSearchIcon);

            this.cboFilterStatus = new ComboBox { Location = new Point(304, 8), Size = new Size(170, 34), DropDownStyle = ComboBoxStyle.DropDownList, FlatStyle = FlatStyle.Flat, Font = new Font("Segoe UI", 10F), Anchor = AnchorStyles.Top | AnchorStyles.Left };
            this.cboFilterStatus.SelectedIndexChanged += new EventHandler(this.Filter_Changed);

            this.btnNew = UiTheme.CreateSecondaryButton("➕  New Invoice", 130);
            this.btnSave = UiTheme.CreatePrimaryButton("💾  Save", 100);
            this.btnDelete = UiTheme.CreateSecondaryButton("🗑  Delete", 100);
            this.btnDelete.BackColor = AppConstants.AccentRed;
            this.btnDelete.Enabled = false;
            this.btnNew.Click += new EventHandler(this.BtnNew_Click);
            this.btnSave.Click += new EventHandler(this.BtnSave_Click);
            this.btnDelete.Click += new EventHandler(this.BtnDelete_Click);

            FlowLayoutPanel actions = new()
            {
                Dock = DockStyle.Right,
                FlowDirection = FlowDirection.RightToLeft,
                WrapContents = false,
                AutoSize = true,
                BackColor = AppConstants.ContentBg,
                Padding = new Padding(0, 2, 0, 0)
            };
            actions.Controls.Add(this.btnDelete);
            actions.Controls.Add(this.btnSave);
            actions.Controls.Add(this.btnNew);

            this.toolbarPanel.Controls.Add(this.searchBox);
            this.toolbarPanel.Controls.Add(this.cboFilterStatus);
            this.toolbarPanel.Controls.Add(actions);

            // ---------- Layout: list (left) + resizable splitter + editor (right) ----------
            this.grid = new DataGridView
            {
                Dock = DockStyle.Left,
                Width = 470,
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
                ColumnHeadersHeight = 32,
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
            grid.RowTemplate.Height = 30;
            grid.SelectionChanged += new EventHandler(this.Grid_SelectionChanged);

            // Drag the vertical Splitter between the grid (Dock=Left) and the editor
            // (Dock=Fill) to widen/narrow the invoice list. MinExtra/MinSize keep the
            // editor usable when the user collapses the list too far.
            this.splitter = new Splitter
            {
                Dock = DockStyle.Left,
                Width = 6,
                BackColor = AppConstants.ContentBg,
                MinExtra = 360,
                MinSize = 300
            };

            this.editorPanel = new Panel { Dock = DockStyle.Fill, BackColor = AppConstants.ContentBg, Padding = new Padding(12, 8, 12, 8) };

            // Editor fields ---------------------------------------------------
            this.editorFields = new TableLayoutPanel
            {
                Dock = DockStyle.Top,
                Height = 156,
                ColumnCount = 4,
                RowCount = 4,
                BackColor = AppConstants.White,
                Padding = new Padding(12, 10, 12, 6)
            };
            editorFields.Paint += (_, e) => { using var pen = new Pen(AppConstants.CardBorder); e.Graphics.DrawRectangle(pen, 0, 0, editorFields.Width - 1, editorFields.Height - 1); };
            editorFields.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 95F));
            editorFields.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 55F));
            editorFields.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 95F));
            editorFields.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 45F));
            for (int r = 0; r < 4; r++) editorFields.RowStyles.Add(new RowStyle(SizeType.Absolute, 34F));

            this.txtInvoiceNo = MakeInput();
            this.cboStatus = MakeCombo(ComboBoxStyle.DropDownList);
            this.txtClient = MakeInput();
            this.txtLinkedCase = MakeInput();
            this.dtpInvoice = MakeDate();
            this.dtpDue = MakeDate();
            this.txtAmount = MakeInput();
            this.txtPaid = MakeInput();
            txtAmount.TextAlign = HorizontalAlignment.Right;
            txtPaid.TextAlign = HorizontalAlignment.Right;
            txtAmount.TextChanged += new EventHandler(this.Amount_Changed);
            txtPaid.TextChanged += new EventHandler(this.Amount_Changed);

            editorFields.Controls.Add(FieldLabel("Invoice No"), 0, 0);
            editorFields.Controls.Add(this.txtInvoiceNo, 1, 0);
            editorFields.Controls.Add(FieldLabel("Status"), 2, 0);
            editorFields.Controls.Add(this.cboStatus, 3, 0);
            editorFields.Controls.Add(FieldLabel("Client"), 0, 1);
            editorFields.Controls.Add(this.txtClient, 1, 1);
            editorFields.Controls.Add(FieldLabel("Linked Case"), 2, 1);
            editorFields.Controls.Add(this.txtLinkedCase, 3, 1);
            editorFields.Controls.Add(FieldLabel("Invoice Date"), 0, 2);
            editorFields.Controls.Add(this.dtpInvoice, 1, 2);
            editorFields.Controls.Add(FieldLabel("Due Date"), 2, 2);
            editorFields.Controls.Add(this.dtpDue, 3, 2);
            editorFields.Controls.Add(FieldLabel("Amount (₹)"), 0, 3);
            editorFields.Controls.Add(this.txtAmount, 1, 3);
            editorFields.Controls.Add(FieldLabel("Paid (₹)"), 2, 3);
            editorFields.Controls.Add(this.txtPaid, 3, 3);

            // Balance row
            TableLayoutPanel balanceRow = new()
            {
                Dock = DockStyle.Top,
                Height = 38,
                ColumnCount = 4,
                RowCount = 1,
                BackColor = AppConstants.ContentBg,
                Padding = new Padding(0, 4, 0, 2)
            };
            balanceRow.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 95F));
            balanceRow.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 55F));
            balanceRow.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 95F));
            balanceRow.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 45F));
            balanceRow.RowStyles.Add(new RowStyle(SizeType.Absolute, 32F));
            this.txtBalance = MakeInput();
            txtBalance.ReadOnly = true;
            txtBalance.TextAlign = HorizontalAlignment.Right;
            txtBalance.BackColor = Color.FromArgb(247, 249, 252);
            txtBalance.Font = new Font("Segoe UI", 10F, FontStyle.Bold);
            balanceRow.Controls.Add(FieldLabel("Balance (₹)", AppConstants.ContentBg), 0, 0);
            balanceRow.Controls.Add(this.txtBalance, 1, 0);

            // Notes
            this.lblBody = new Label
            {
                Text = "Description / Notes",
                Dock = DockStyle.Top,
                Height = 24,
                Font = new Font("Segoe UI Semibold", 9.5F, FontStyle.Bold),
                ForeColor = AppConstants.TextDark,
                TextAlign = ContentAlignment.MiddleLeft,
                Padding = new Padding(2, 4, 0, 0),
                BackColor = AppConstants.ContentBg
            };
            this.rtbNotes = new RichTextBox
            {
                Dock = DockStyle.Fill,
                BorderStyle = BorderStyle.FixedSingle,
                BackColor = AppConstants.White,
                Font = new Font("Segoe UI", 10.5F),
                AcceptsTab = true,
                HideSelection = false
            };

            editorPanel.Controls.Add(rtbNotes);
            editorPanel.Controls.Add(lblBody);
            editorPanel.Controls.Add(balanceRow);
            editorPanel.Controls.Add(editorFields);

            // Container that pairs the grid (left) with the editor (right), with the
            // splitter between them so the user can drag it to size either pane.
            this.bodyPanel = new Panel { Dock = DockStyle.Fill, BackColor = AppConstants.ContentBg, Padding = new Padding(12, 4, 12, 4) };
            bodyPanel.Controls.Add(editorPanel);   // Dock=Fill
            bodyPanel.Controls.Add(splitter);      // Dock=Left, draggable divider
            bodyPanel.Controls.Add(grid);          // Dock=Left, docked first so it sits at the left edge

            // ---------- Status bar ----------
            this.statusBar = new Panel { Dock = DockStyle.Bottom, Height = 26, BackColor = AppConstants.SidebarDark };
            this.lblStatus = new Label { Dock = DockStyle.Fill, Text = "Ready.", ForeColor = AppConstants.SidebarText, Font = new Font("Segoe UI", 8.5F), TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(12, 0, 0, 0) };
            statusBar.Controls.Add(lblStatus);

            // ---------- Form ----------
            this.Controls.Add(bodyPanel);
            this.Controls.Add(toolbarPanel);
            this.Controls.Add(summaryPanel);
            this.Controls.Add(statusBar);
            this.Controls.Add(headerPanel);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = AppConstants.ContentBg;
            this.Text = "Fees & Billing  -  TALROMEX";
            this.StartPosition = FormStartPosition.CenterParent;
            this.MinimumSize = new Size(1040, 640);
            this.Size = new Size(1200, 760);
            this.Load += new EventHandler(this.FeesBillingForm_Load);
            this.ResumeLayout(true);
        }

        private static TextBox MakeInput()
        {
            // Every editor text box takes the shared styled look, then fills its table cell with a
            // right gap before the next label.
            var tb = UiTheme.CreateStyledTextBox(false);
            tb.Dock = DockStyle.Fill;
            tb.Margin = new Padding(0, 2, 10, 4);
            return tb;
        }

        private static ComboBox MakeCombo(ComboBoxStyle style) => new()
        {
            Dock = DockStyle.Fill,
            DropDownStyle = style,
            FlatStyle = FlatStyle.Flat,
            Font = new Font("Segoe UI", 9.5F),
            Margin = new Padding(0, 2, 10, 4)
        };

        /// <summary>
        /// The check box lets the user leave a date empty. Pickers start unchecked until SetDate
        /// gives them a value.
        /// </summary>
        private static DateTimePicker MakeDate() => new()
        {
            Dock = DockStyle.Fill,
            Format = DateTimePickerFormat.Short,
            ShowCheckBox = true,
            Checked = false,
            Font = new Font("Segoe UI", 9.5F),
            Margin = new Padding(0, 2, 10, 4)
        };

        /// <summary>
        /// White matches the editorFields background; the balance row passes ContentBg instead.
        /// </summary>
        private static Label FieldLabel(string text) => FieldLabel(text, AppConstants.White);

        private static Label FieldLabel(string text, Color back) => new()
        {
            Text = text,
            Dock = DockStyle.Fill,
            Font = new Font("Segoe UI Semibold", 9.5F, FontStyle.Bold),
            ForeColor = AppConstants.DarkBlue,
            TextAlign = ContentAlignment.MiddleLeft,
            BackColor = back
        };

        /// <summary>
        /// Builds a financial summary card: a coloured left accent strip, a
        /// large value label and a small muted caption underneath.
        /// </summary>
        private static Panel BuildSummaryCard(string caption, Color accent, out Label valueLabel)
        {
            // The Paint handler draws a one-pixel border inside the card's bounds on every
            // repaint.
            Panel card = new() { Dock = DockStyle.Fill, Margin = new Padding(6), BackColor = AppConstants.White };
            card.Paint += (_, e) => { using var pen = new Pen(AppConstants.CardBorder); e.Graphics.DrawRectangle(pen, 0, 0, card.Width - 1, card.Height - 1); };
            Panel strip = new() { Dock = DockStyle.Left, Width = 5, BackColor = accent };
            valueLabel = new Label
            {
                Text = "₹0",
                Dock = DockStyle.Top,
                Height = 34,
                Font = new Font("Segoe UI", 15F, FontStyle.Bold),
                ForeColor = AppConstants.TextDark,
                TextAlign = ContentAlignment.MiddleLeft,
                Padding = new Padding(14, 6, 0, 0)
            };
            Label captionLabel = new()
            {
                Text = caption,
                Dock = DockStyle.Top,
                Height = 20,
                Font = new Font("Segoe UI", 8.5F),
                ForeColor = AppConstants.TextMuted,
                TextAlign = ContentAlignment.MiddleLeft,
                Padding = new Padding(16, 0, 0, 0)
            };
            // Added in reverse of their layout: the strip docks left first, then the value on top,
            // then the caption beneath it.
            card.Controls.Add(captionLabel);
            card.Controls.Add(valueLabel);
            card.Controls.Add(strip);
            return card;
        }

        // Header ---------------------------------------------------------
        private Panel headerPanel;
        private Label lblHeading;
        private Label lblSubHeading;

        // Summary --------------------------------------------------------
        private Panel summaryPanel;
        private TableLayoutPanel summaryLayout;
        /// <summary>
        /// Filled by BuildSummaryCard through its out parameter and rewritten by UpdateSummary
        /// after each load.
        /// </summary>
        private Label lblBilledValue;
        private Label lblCollectedValue;
        private Label lblOutstandingValue;
        private Label lblOverdueValue;

        // Toolbar --------------------------------------------------------
        private Panel toolbarPanel;
        private Panel searchBox;
        private Label lblSearchIcon;
        private TextBox txtSearch;
        private ComboBox cboFilterStatus;
        private Button btnNew;
        private Button btnSave;
        private Button btnDelete;

        // Body -----------------------------------------------------------
        private Panel bodyPanel;
        private DataGridView grid;
        private Splitter splitter;
        private Panel editorPanel;
        private TableLayoutPanel editorFields;
        private TextBox txtInvoiceNo;
        private ComboBox cboStatus;
        private TextBox txtClient;
        private TextBox txtLinkedCase;
        private DateTimePicker dtpInvoice;
        private DateTimePicker dtpDue;
        private TextBox txtAmount;
        private TextBox txtPaid;
        /// <summary>
        /// Read-only; its text and colour come only from UpdateBalance.
        /// </summary>
        private TextBox txtBalance;
        private Label lblBody;
        /// <summary>
        /// Holds Notes or Description, depending on the test in LoadIntoEditor.
        /// </summary>
        private RichTextBox rtbNotes;

        // Status bar -----------------------------------------------------
        private Panel statusBar;
        private Label lblStatus;
        private System.ComponentModel.IContainer components;
        #endregion
    }
}
