/*
 * Shows a searchable client list on the left and, for the selected client, its cases, stored
 * documents, fee entries and a summary report on the right. LoadClients reads every client into
 * _allClients once. ApplyFilter narrows that list by the search text, and PopulateClients rebuilds
 * the grid and selects its first row, which raises SelectionChanged and makes ShowClientDetail
 * refill the detail grids from ClientStore. Each grid row carries its model object in Tag, and the
 * handlers read the selection back from Tag rather than from cell text. After an add, edit or
 * delete, RefreshAndReselect reloads from the store, reapplies the filter and moves the selection
 * back to the affected client.
 */
namespace Talromex.Forms
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;

    using Talromex.Models;
    using Talromex.Services;
    using Talromex.Utilities;

    /// <summary>
    /// The Clients module: client master, per-client case list, document store and
    /// fee ledger. A client grid on the left and a detail area on the right.
    /// </summary>
    public class ClientsForm : BaseForm
    {
        private readonly IExceptionLogger _logger;
        private readonly ClientStore _clientStore;
        private readonly CaseStore _caseStore;
        /// <summary>
        /// In-memory copy of every client from the store. Filtering works over this list, so typing
        /// in the search box does not call GetAll again, although PopulateClients still asks the
        /// store for counts on each row.
        /// </summary>
        private readonly List<ClientItem> _allClients = new List<ClientItem>();
        /// <summary>
        /// Client behind the grid's current row, assigned only in ClientsGrid_SelectionChanged. It
        /// is null while the grid is empty or being refilled, so the client-level handlers check it
        /// before acting.
        /// </summary>
        private ClientItem _selectedClient;

        private System.ComponentModel.IContainer components = null;
        private Panel headerPanel;
        private Label lblHeading;
        private Label lblSubHeading;
        private Panel toolbarPanel;
        private Panel searchBox;
        private TextBox txtSearch;
        private Button btnAdd;
        private Button btnEdit;
        private Button btnDelete;
        private Label lblTotal;
        private Panel clientsHost;
        private DataGridView clientsGrid;
        private Panel detailHost;
        private Panel detailHeader;
        private Label lblClientName;
        private Label lblClientContact;
        private TabControl detailTabs;
        private TabPage tabCases;
        private TabPage tabDocuments;
        private TabPage tabFees;
        private TabPage tabReport;
        private DataGridView casesGrid;
        private Panel documentsToolbar;
        private Button btnAddDocument;
        private Button btnOpenDocument;
        private Button btnDeleteDocument;
        private DataGridView documentsGrid;
        private Panel feesToolbar;
        private Button btnAddFee;
        private Button btnEditFee;
        private Button btnDeleteFee;
        private DataGridView feesGrid;
        private Panel reportPanel;
        private Label lblReportCases;
        private Label lblReportActive;
        private Label lblReportDisposed;
        private Label lblReportBilled;
        private Label lblReportPaid;
        private Label lblReportOutstanding;
        private Panel statusBar;
        private Label lblStatus;

        /// <summary>
        /// The column builders run after InitializeComponent because that method creates the grids
        /// they add to. The grids are filled later by the Load handler, which InitializeComponent
        /// wires up.
        /// </summary>
        public ClientsForm(IExceptionLogger logger, ClientStore clientStore, CaseStore caseStore)
        {
            this._logger = logger;
            this._clientStore = clientStore;
            this._caseStore = caseStore;

            this.InitializeComponent();
            this.BuildClientColumns();
            this.BuildCaseColumns();
            this.BuildDocumentColumns();
            this.BuildFeeColumns();
        }

        /// <summary>
        /// A store failure here is logged and reported in the status bar instead of escaping the
        /// Load event, so the form still opens with whatever the grids hold.
        /// </summary>
        private void ClientsForm_Load(object sender, EventArgs e)
        {
            try
            {
                this.LoadClients();
                this.ApplyFilter();
            }
            catch (Exception ex)
            {
                this._logger.Log(ex, nameof(ClientsForm));
                this.lblStatus.Text = "Unable to load clients.";
            }
        }

        /// <summary>
        /// Clears the list before adding, so repeated refreshes replace the clients instead of
        /// duplicating them. Callers must follow this with ApplyFilter for the grid to reflect the
        /// new list.
        /// </summary>
        private void LoadClients()
        {
            this._allClients.Clear();
            this._allClients.AddRange(this._clientStore.GetAll());
        }

        // ------------------------------------------------------------- grid columns

        private void BuildClientColumns()
        {
            this.clientsGrid.Columns.Clear();
            AddColumn(this.clientsGrid, "Client", 180);
            AddColumn(this.clientsGrid, "Mobile", 100);
            AddColumn(this.clientsGrid, "Cases", 50);
            AddColumn(this.clientsGrid, "Outstanding", 90);
        }

        private void BuildCaseColumns()
        {
            this.casesGrid.Columns.Clear();
            AddColumn(this.casesGrid, "Case Number", 130);
            AddColumn(this.casesGrid, "Title", 240);
            AddColumn(this.casesGrid, "Court", 130);
            AddColumn(this.casesGrid, "Next Hearing", 100);
            AddColumn(this.casesGrid, "Status", 90);
        }

        private void BuildDocumentColumns()
        {
            this.documentsGrid.Columns.Clear();
            AddColumn(this.documentsGrid, "File", 180);
            AddColumn(this.documentsGrid, "Type", 100);
            AddColumn(this.documentsGrid, "Uploaded", 100);
            AddColumn(this.documentsGrid, "Description", 200);
        }

        private void BuildFeeColumns()
        {
            this.feesGrid.Columns.Clear();
            AddColumn(this.feesGrid, "Date", 90);
            AddColumn(this.feesGrid, "Type", 110);
            AddColumn(this.feesGrid, "Description", 160);
            AddColumn(this.feesGrid, "Amount", 80);
            AddColumn(this.feesGrid, "Paid", 80);
            AddColumn(this.feesGrid, "Balance", 80);
            AddColumn(this.feesGrid, "Status", 80);
        }

        /// <summary>
        /// The weight is a FillWeight, which is a relative share of the grid width and not pixels.
        /// For example, the client grid weights 180, 100, 50 and 90 sum to 420, so the Client
        /// column gets 180/420, about 43% of the width. Sorting is turned off so rows stay in the
        /// order the code added them, such as cases ordered by hearing date.
        /// </summary>
        private static void AddColumn(DataGridView grid, string header, int weight)
        {
            grid.Columns.Add(new DataGridViewTextBoxColumn
            {
                HeaderText = header,
                AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill,
                FillWeight = weight,
                SortMode = DataGridViewColumnSortMode.NotSortable,
            });
        }

        // ------------------------------------------------------------ filtering

        private void Filter_Changed(object sender, EventArgs e) => this.ApplyFilter();

        /// <summary>
        /// The search text is trimmed, so a term that is only spaces counts as empty and matches
        /// every client. Otherwise a client is kept when its name, mobile, email or city contains
        /// the term, ignoring case. For example, " ram " becomes "ram" and matches "Ramesh". With 3
        /// matches out of 40 clients, the status reads "Showing 3 of 40 client(s)."
        /// </summary>
        private void ApplyFilter()
        {
            var term = this.txtSearch.Text.Trim();
            var filtered = this._allClients
                .Where(c =>
                    string.IsNullOrEmpty(term)
                    || ContainsText(c.Name, term)
                    || ContainsText(c.Mobile, term)
                    || ContainsText(c.Email, term)
                    || ContainsText(c.City, term))
                .ToList();

            this.PopulateClients(filtered);
            this.lblTotal.Text = $"{filtered.Count:N0} client(s)";
            this.lblStatus.Text = filtered.Count == 0
                ? "No clients match the current search."
                : $"Showing {filtered.Count:N0} of {this._allClients.Count:N0} client(s).";
        }

        /// <summary>
        /// Makes two store calls per client, one for the case count and one for the outstanding
        /// amount, so a refill costs about twice the row count in queries. Layout is suspended
        /// while rows are added to avoid repainting after each row.
        /// </summary>
        private void PopulateClients(IReadOnlyList<ClientItem> clients)
        {
            this.clientsGrid.SuspendLayout();
            this.clientsGrid.Rows.Clear();

            foreach (var client in clients)
            {
                var caseCount = this._clientStore.GetCaseCount(client.ClientId);
                var outstanding = this._clientStore.GetOutstanding(client.ClientId);
                var idx = this.clientsGrid.Rows.Add(new object[]
                {
                    client.Name,
                    DashIfEmpty(client.Mobile),
                    caseCount,
                    FormatCurrency(outstanding),
                });
                // The row keeps its ClientItem so that selection handling and RefreshAndReselect
                // can identify the client by ClientId, not by the displayed name.
                this.clientsGrid.Rows[idx].Tag = client;
            }

            this.clientsGrid.ClearSelection();
            this.clientsGrid.ResumeLayout();

            // Selecting row 0 and setting CurrentCell raises SelectionChanged, which loads that
            // client's detail. With no rows, ShowClientDetail(null) is called directly so the
            // detail area and buttons are reset even if no selection event fires.
            if (this.clientsGrid.Rows.Count > 0)
            {
                this.clientsGrid.Rows[0].Selected = true;
                this.clientsGrid.CurrentCell = this.clientsGrid.Rows[0].Cells[0];
            }
            else
            {
                this.ShowClientDetail(null);
            }
        }

        // ---------------------------------------------------------- selection

        private void ClientsGrid_SelectionChanged(object sender, EventArgs e)
        {
            // Clearing or refilling the grid also raises this event, and CurrentRow can then be
            // null. The Tag cast gives null in that case, which clears the detail area and
            // disables the client-dependent buttons. Disposing the grid raises it as well, and
            // then the detail grids are already gone, so a form being disposed is not refilled.
            if (this.Disposing || this.IsDisposed) return;
            this._selectedClient = this.clientsGrid.CurrentRow?.Tag as ClientItem;
            this.ShowClientDetail(this._selectedClient);
        }

        /// <summary>
        /// All eight action buttons follow the client selection. The document and fee open, edit
        /// and delete handlers still check their own grid's current row, because a client can have
        /// no documents or fees. Each call reloads cases, documents and fees from the store, and
        /// UpdateReport fetches the cases a second time.
        /// </summary>
        private void ShowClientDetail(ClientItem client)
        {
            var hasClient = client != null;
            this.btnEdit.Enabled = hasClient;
            this.btnDelete.Enabled = hasClient;
            this.btnAddDocument.Enabled = hasClient;
            this.btnOpenDocument.Enabled = hasClient;
            this.btnDeleteDocument.Enabled = hasClient;
            this.btnAddFee.Enabled = hasClient;
            this.btnEditFee.Enabled = hasClient;
            this.btnDeleteFee.Enabled = hasClient;

            if (!hasClient)
            {
                this.lblClientName.Text = "Select a client";
                this.lblClientContact.Text = string.Empty;
                this.casesGrid.Rows.Clear();
                this.documentsGrid.Rows.Clear();
                this.feesGrid.Rows.Clear();
                this.UpdateReport(null);
                return;
            }

            this.lblClientName.Text = client.Name;
            var contact = new List<string>();
            if (!string.IsNullOrWhiteSpace(client.Mobile)) contact.Add(client.Mobile);
            if (!string.IsNullOrWhiteSpace(client.Email)) contact.Add(client.Email);
            if (!string.IsNullOrWhiteSpace(client.City)) contact.Add(client.City);
            // Only non-blank parts are joined. For example, a client with a mobile and a city but
            // no email shows just those two, separated by one dot.
            this.lblClientContact.Text = string.Join("    ·    ", contact);

            this.PopulateCases(this._clientStore.GetCases(client.ClientId));
            this.PopulateDocuments(this._clientStore.GetDocuments(client.ClientId));
            this.PopulateFees(this._clientStore.GetFees(client.ClientId));
            this.UpdateReport(client);
        }

        private void PopulateCases(IReadOnlyList<CaseItem> cases)
        {
            this.casesGrid.SuspendLayout();
            this.casesGrid.Rows.Clear();

            // Cases with a hearing date come first, earliest first. A null date is treated as
            // DateTime.MaxValue, so undated cases sort last. OrderBy is stable, so ties keep the
            // store's order.
            foreach (var item in cases.OrderBy(c => c.NextHearing ?? DateTime.MaxValue))
            {
                var nextHearing = item.NextHearing?.ToString("dd MMM yyyy") ?? "-";
                var idx = this.casesGrid.Rows.Add(new object[]
                {
                    item.CaseNumber,
                    BuildTitle(item),
                    item.Court,
                    nextHearing,
                    item.Status,
                });
                var row = this.casesGrid.Rows[idx];
                row.Tag = item;
                // Index 4 is the Status column as laid out in BuildCaseColumns. Reordering those
                // columns means changing this index.
                row.Cells[4].Style.ForeColor = StatusColor(item.Status);
                row.Cells[4].Style.Font = UiTheme.BoldCellFont;
            }

            this.casesGrid.ClearSelection();
            this.casesGrid.ResumeLayout();
        }

        /// <summary>
        /// Rows stay in the order the store returns them, and each row's Tag holds the document so
        /// open and delete can reach its StoredPath and DocumentId.
        /// </summary>
        private void PopulateDocuments(IReadOnlyList<ClientDocumentItem> docs)
        {
            this.documentsGrid.SuspendLayout();
            this.documentsGrid.Rows.Clear();

            foreach (var doc in docs)
            {
                var idx = this.documentsGrid.Rows.Add(new object[]
                {
                    doc.FileName,
                    doc.DocumentType,
                    doc.UploadedDate.ToString("dd MMM yyyy"),
                    doc.Description,
                });
                this.documentsGrid.Rows[idx].Tag = doc;
            }

            this.documentsGrid.ClearSelection();
            this.documentsGrid.ResumeLayout();
        }

        private void PopulateFees(IReadOnlyList<ClientFeeItem> fees)
        {
            this.feesGrid.SuspendLayout();
            this.feesGrid.Rows.Clear();

            foreach (var fee in fees)
            {
                var idx = this.feesGrid.Rows.Add(new object[]
                {
                    fee.CreatedDate.ToString("dd MMM yyyy"),
                    fee.FeeType,
                    fee.Description,
                    FormatCurrency(fee.Amount),
                    FormatCurrency(fee.PaidAmount),
                    FormatCurrency(fee.Balance),
                    fee.Status,
                });
                var row = this.feesGrid.Rows[idx];
                row.Tag = fee;
                // Index 6 is the Status column from BuildFeeColumns.
                row.Cells[6].Style.ForeColor = FeeStatusColor(fee.Status);
                row.Cells[6].Style.Font = UiTheme.BoldCellFont;
            }

            this.feesGrid.ClearSelection();
            this.feesGrid.ResumeLayout();
        }

        /// <summary>
        /// A null client writes zero placeholders in the same "caption:  value" form that
        /// MakeReportLine uses. Cases are counted as active unless their status is exactly
        /// "Disposed" or "Closed", and the disposed count is the remainder. For example, 5 cases
        /// with one Disposed and one Closed give Active 3 and Disposed / Closed 2.
        /// </summary>
        private void UpdateReport(ClientItem client)
        {
            if (client == null)
            {
                this.lblReportCases.Text = "Total Cases:  0";
                this.lblReportActive.Text = "Active Cases:  0";
                this.lblReportDisposed.Text = "Disposed / Closed:  0";
                this.lblReportBilled.Text = "Total Billed:  ₹ 0";
                this.lblReportPaid.Text = "Total Received:  ₹ 0";
                this.lblReportOutstanding.Text = "Outstanding:  ₹ 0";
                return;
            }

            var cases = this._clientStore.GetCases(client.ClientId);
            var active = cases.Count(c => c.Status != "Disposed" && c.Status != "Closed");
            var disposed = cases.Count - active;

            this.lblReportCases.Text = $"Total Cases:  {cases.Count:N0}";
            this.lblReportActive.Text = $"Active Cases:  {active:N0}";
            this.lblReportDisposed.Text = $"Disposed / Closed:  {disposed:N0}";
            this.lblReportBilled.Text = "Total Billed:  " + FormatCurrency(this._clientStore.GetTotalBilled(client.ClientId));
            this.lblReportPaid.Text = "Total Received:  " + FormatCurrency(this._clientStore.GetTotalPaid(client.ClientId));
            this.lblReportOutstanding.Text = "Outstanding:  " + FormatCurrency(this._clientStore.GetOutstanding(client.ClientId));
        }

        // ------------------------------------------------------------ client CRUD

        private void BtnAdd_Click(object sender, EventArgs e)
        {
            // The dialog is disposed when the handler exits. Only an OK result triggers a refresh,
            // which then selects the saved client by the id the dialog reports.
            using var dialog = new AddEditClientForm(this._logger, this._clientStore);
            if (dialog.ShowDialog(this) != DialogResult.OK) return;
            this.RefreshAndReselect(dialog.SavedClientId);
        }

        private void BtnEdit_Click(object sender, EventArgs e)
        {
            if (this._selectedClient == null) return;
            using var dialog = new AddEditClientForm(this._logger, this._clientStore, this._selectedClient);
            if (dialog.ShowDialog(this) != DialogResult.OK) return;
            this.RefreshAndReselect(dialog.SavedClientId);
        }

        private void BtnDelete_Click(object sender, EventArgs e)
        {
            if (this._selectedClient == null) return;

            // The second button, No, is the default, so pressing Enter does not delete.
            var confirm = MessageBox.Show(
                $"Delete client '{this._selectedClient.Name}'?" + "\n\n"
                + "Linked cases will be kept but unlinked from this client.",
                "Delete Client", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
            if (confirm != DialogResult.Yes) return;

            try
            {
                // After deletion the list is reloaded and refiltered. The deleted client's row is
                // gone, so selection falls to the first remaining row.
                this._clientStore.Delete(this._selectedClient.ClientId);
                this.LoadClients();
                this.ApplyFilter();
                this.lblStatus.Text = "Client deleted.";
            }
            catch (Exception ex)
            {
                this._logger.Log(ex, nameof(ClientsForm));
                MessageBox.Show("Unable to delete the client.", "Clients", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        // ------------------------------------------------------------ documents

        private void BtnAddDocument_Click(object sender, EventArgs e)
        {
            // The chosen file is copied into a folder named after the ClientId before the user
            // picks a type, and cancelling the type dialog deletes that copy. CreateDirectory does
            // nothing if the folder already exists. The stored name is prefixed with the local
            // time to the second in yyyyMMdd_HHmmss form. Because overwrite is false, adding the
            // same file name twice within one second throws, and that error is logged and
            // reported.
            if (this._selectedClient == null) return;

            using var picker = new OpenFileDialog
            {
                Title = "Select document to attach",
                Filter = "All files (*.*)|*.*|PDF (*.pdf)|*.pdf|Images (*.jpg;*.png)|*.jpg;*.png|Word (*.doc;*.docx)|*.doc;*.docx",
            };
            if (picker.ShowDialog(this) != DialogResult.OK) return;

            try
            {
                var sourcePath = picker.FileName;
                var clientDir = Path.Combine(AppConstants.ClientDocumentsDirectory, this._selectedClient.ClientId.ToString());
                Directory.CreateDirectory(clientDir);

                var fileName = Path.GetFileName(sourcePath);
                var storedPath = Path.Combine(clientDir, $"{DateTime.Now:yyyyMMdd_HHmmss}_{fileName}");
                File.Copy(sourcePath, storedPath, overwrite: false);

                using var typeDialog = new DocumentTypeForm();
                if (typeDialog.ShowDialog(this) != DialogResult.OK)
                {
                    File.Delete(storedPath);
                    return;
                }

                // The record keeps the original file name for display and the timestamped
                // StoredPath for opening and deleting.
                this._clientStore.AddDocument(new ClientDocumentItem
                {
                    ClientId = this._selectedClient.ClientId,
                    FileName = fileName,
                    StoredPath = storedPath,
                    DocumentType = typeDialog.SelectedType,
                    Description = typeDialog.Description,
                });

                // Refills the detail grids so the new document appears, then switches to the
                // Documents tab.
                this.ShowClientDetail(this._selectedClient);
                this.detailTabs.SelectedTab = this.tabDocuments;
                this.lblStatus.Text = "Document added.";
            }
            catch (Exception ex)
            {
                this._logger.Log(ex, nameof(ClientsForm));
                MessageBox.Show("Unable to add the document.", "Clients", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void BtnOpenDocument_Click(object sender, EventArgs e)
        {
            this.OpenSelectedDocument();
        }

        /// <summary>
        /// Used by both the Open button and a double-click on a document row. The file's existence
        /// is checked first so a missing file gets a specific warning. UseShellExecute makes the
        /// operating system open the file with its associated program.
        /// </summary>
        private void OpenSelectedDocument()
        {
            if (this.documentsGrid.CurrentRow?.Tag is not ClientDocumentItem doc) return;

            if (!File.Exists(doc.StoredPath))
            {
                MessageBox.Show("The file no longer exists on disk.", "Clients", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            try
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(doc.StoredPath)
                {
                    UseShellExecute = true,
                });
            }
            catch (Exception ex)
            {
                this._logger.Log(ex, nameof(ClientsForm));
                MessageBox.Show("Unable to open the document.", "Clients", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// The file on disk is removed before the store record. A file that is already missing is
        /// skipped, so the record can still be deleted.
        /// </summary>
        private void BtnDeleteDocument_Click(object sender, EventArgs e)
        {
            if (this.documentsGrid.CurrentRow?.Tag is not ClientDocumentItem doc) return;

            var confirm = MessageBox.Show($"Delete document '{doc.FileName}'?", "Clients",
                MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            if (confirm != DialogResult.Yes) return;

            try
            {
                if (File.Exists(doc.StoredPath)) File.Delete(doc.StoredPath);
                this._clientStore.DeleteDocument(doc.DocumentId);
                this.ShowClientDetail(this._selectedClient);
                this.lblStatus.Text = "Document deleted.";
            }
            catch (Exception ex)
            {
                this._logger.Log(ex, nameof(ClientsForm));
                MessageBox.Show("Unable to delete the document.", "Clients", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        // ------------------------------------------------------------ fee ledger

        private void BtnAddFee_Click(object sender, EventArgs e)
        {
            if (this._selectedClient == null) return;

            using var dialog = new ClientFeeForm(this._logger, this._clientStore, this._caseStore, this._selectedClient.ClientId);
            if (dialog.ShowDialog(this) != DialogResult.OK) return;
            // A fee changes the client's outstanding amount in the list as well as the detail.
            this.RefreshAndReselect(this._selectedClient.ClientId);
            // The refresh refills the grids but does not change the active tab, so the Fee Ledger
            // tab is selected here to show the new entry.
            this.detailTabs.SelectedTab = this.tabFees;
        }

        private void BtnEditFee_Click(object sender, EventArgs e)
        {
            this.EditSelectedFee();
        }

        /// <summary>
        /// Shared by the Edit button and a double-click on a fee row. The dialog receives both the
        /// client id and the chosen fee.
        /// </summary>
        private void EditSelectedFee()
        {
            if (this._selectedClient == null) return;
            if (this.feesGrid.CurrentRow?.Tag is not ClientFeeItem fee) return;

            using var dialog = new ClientFeeForm(this._logger, this._clientStore, this._caseStore, this._selectedClient.ClientId, fee);
            if (dialog.ShowDialog(this) != DialogResult.OK) return;
            this.RefreshAndReselect(this._selectedClient.ClientId);
        }

        private void BtnDeleteFee_Click(object sender, EventArgs e)
        {
            if (this.feesGrid.CurrentRow?.Tag is not ClientFeeItem fee) return;

            var confirm = MessageBox.Show("Delete this fee entry?", "Clients",
                MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            if (confirm != DialogResult.Yes) return;

            try
            {
                this._clientStore.DeleteFee(fee.FeeId);
                // If no client is selected, null is passed and RefreshAndReselect stops after
                // refilling the list.
                this.RefreshAndReselect(this._selectedClient?.ClientId);
                this.lblStatus.Text = "Fee entry deleted.";
            }
            catch (Exception ex)
            {
                this._logger.Log(ex, nameof(ClientsForm));
                MessageBox.Show("Unable to delete the fee entry.", "Clients", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        // ---------------------------------------------------- case drill-down

        private void CasesGrid_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // A double-click on the column header gives RowIndex -1, which is ignored.
            if (e.RowIndex < 0 || this.casesGrid.Rows[e.RowIndex].Tag is not CaseItem caseItem) return;

            try
            {
                // The same case dialog is put into edit mode for the clicked case. On OK the
                // client list is refreshed because a case change can alter the client's case count
                // and report.
                using var caseForm = new AddCaseForm(this._logger, this._caseStore, this._clientStore);
                caseForm.ConfigureForEdit(caseItem);
                if (caseForm.ShowDialog(this) == DialogResult.OK)
                {
                    this.RefreshAndReselect(this._selectedClient?.ClientId);
                }
            }
            catch (Exception ex)
            {
                this._logger.Log(ex, nameof(ClientsForm));
                MessageBox.Show("Unable to open the selected case.", "Clients", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        // ------------------------------------------------------------ helpers

        private void RefreshAndReselect(int? clientId)
        {
            this.LoadClients();
            this.ApplyFilter();

            if (!clientId.HasValue) return;
            foreach (DataGridViewRow row in this.clientsGrid.Rows)
            {
                if (row.Tag is ClientItem c && c.ClientId == clientId.Value)
                {
                    row.Selected = true;
                    this.clientsGrid.CurrentCell = row.Cells[0];
                    return;
                }
            }
        }

        /// <summary>
        /// A non-blank Title is used as is. Otherwise the trimmed parties are joined, for example
        /// "A" and "B" give "A vs. B". If one side is blank the other is returned alone, and if
        /// both are blank the result is empty.
        /// </summary>
        private static string BuildTitle(CaseItem c)
        {
            if (!string.IsNullOrWhiteSpace(c.Title)) return c.Title;
            var petitioner = c.Petitioner.Trim();
            var respondent = c.Respondent.Trim();
            if (petitioner.Length > 0 && respondent.Length > 0) return petitioner + " vs. " + respondent;
            return petitioner.Length > 0 ? petitioner : respondent;
        }

        private static string DashIfEmpty(string value) => string.IsNullOrWhiteSpace(value) ? "-" : value;

        /// <summary>
        /// Group separators come from the current culture. For example, 1234.5 under a culture with
        /// three-digit groups gives "₹ 1,234.50".
        /// </summary>
        private static string FormatCurrency(decimal amount) => amount.ToString("₹ #,##0.00");

        /// <summary>
        /// Ordinal, case-insensitive substring test used by the search filter.
        /// </summary>
        private static bool ContainsText(string source, string term)
            => source.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0;

        /// <summary>
        /// Matches the case status text exactly, including case. Any other value is shown in the
        /// default dark text colour.
        /// </summary>
        private static Color StatusColor(string status) => status switch
        {
            "Pending" => AppConstants.AccentBlue,
            "In Progress" => AppConstants.AccentAmber,
            "Hearing Today" => AppConstants.AccentGreen,
            "Awaiting Orders" => AppConstants.AccentPurple,
            "Disposed" => AppConstants.AccentTeal,
            "Closed" => AppConstants.AccentRed,
            _ => AppConstants.TextDark,
        };

        /// <summary>
        /// Matches the fee status exactly, and any unlisted status falls back to blue.
        /// </summary>
        private static Color FeeStatusColor(string status) => status switch
        {
            "Paid" => AppConstants.AccentGreen,
            "Partial" => AppConstants.AccentAmber,
            "Overdue" => AppConstants.AccentRed,
            _ => AppConstants.AccentBlue,
        };

        // ============================================================= UI build

        protected override void Dispose(bool disposing)
        {
            // Releases the component container created in InitializeComponent before the base
            // form's own disposal.
            if (disposing && this.components != null) this.components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Docked controls are laid out from the last added to the first. Because of that,
        /// headerPanel, added last, takes the top edge, the status bar takes the bottom, the
        /// toolbar sits under the header, clientsHost takes the left and detailHost fills the rest.
        /// The same rule explains why each heading label is added after the label meant to sit
        /// below it.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.SuspendLayout();

            this.headerPanel = new Panel { Dock = DockStyle.Top, Height = 64, BackColor = AppConstants.SidebarDark };
            this.lblHeading = new Label
            {
                Text = "👥  Clients",
                Dock = DockStyle.Top,
                Height = 36,
                ForeColor = AppConstants.White,
                Font = new Font("Segoe UI", 15F, FontStyle.Bold),
                Padding = new Padding(18, 8, 0, 0),
            };
            this.lblSubHeading = new Label
            {
                Text = "Client master, cases, documents, fees and reports",
                Dock = DockStyle.Top,
                Height = 24,
                ForeColor = AppConstants.SidebarText,
                Font = new Font("Segoe UI", 8.5F),
                Padding = new Padding(20, 0, 0, 0),
            };
            this.headerPanel.Controls.Add(this.lblSubHeading);
            this.headerPanel.Controls.Add(this.lblHeading);

            this.toolbarPanel = new Panel
            {
                Dock = DockStyle.Top,
                Height = 54,
                BackColor = AppConstants.ContentBg,
                Padding = new Padding(14, 10, 14, 8),
            };

            this.searchBox = new Panel
            {
                Location = new Point(14, 10),
                Size = new Size(320, 34),
                BackColor = AppConstants.White,
                BorderStyle = BorderStyle.FixedSingle,
                Anchor = AnchorStyles.Top | AnchorStyles.Left,
            };
            var searchIcon = new Label
            {
                Text = "🔍",
                Dock = DockStyle.Left,
                Width = 34,
                Font = new Font("Segoe UI Emoji", 10F),
                ForeColor = AppConstants.TextMuted,
                TextAlign = ContentAlignment.MiddleCenter,
                BackColor = AppConstants.White,
            };
            this.txtSearch = new TextBox
            {
                Dock = DockStyle.Fill,
                BorderStyle = BorderStyle.None,
                Font = new Font("Segoe UI", 11F),
                BackColor = AppConstants.White,
            };
            WinFormsCompat.SetPlaceholder(this.txtSearch, "Search clients…", showWhenFocused: true);
            this.txtSearch.TextChanged += this.Filter_Changed;
            var inputHost = new Panel { Dock = DockStyle.Fill, Padding = new Padding(0, 6, 8, 0), BackColor = AppConstants.White };
            inputHost.Controls.Add(this.txtSearch);
            this.searchBox.Controls.Add(inputHost);
            this.searchBox.Controls.Add(searchIcon);

            this.btnAdd = UiTheme.CreatePrimaryButton("➕  Add", 100);
            this.btnEdit = UiTheme.CreateSecondaryButton("✏  Edit", 90);
            this.btnDelete = UiTheme.CreateSecondaryButton("🗑  Delete", 100);
            this.btnDelete.BackColor = AppConstants.AccentRed;
            this.btnAdd.Click += this.BtnAdd_Click;
            this.btnEdit.Click += this.BtnEdit_Click;
            this.btnDelete.Click += this.BtnDelete_Click;

            var actionsFlow = new FlowLayoutPanel
            {
                Dock = DockStyle.Right,
                FlowDirection = FlowDirection.RightToLeft,
                WrapContents = false,
                AutoSize = true,
                BackColor = AppConstants.ContentBg,
                Padding = new Padding(0, 2, 0, 0),
            };
            this.lblTotal = new Label
            {
                Width = 160,
                Text = "0 clients",
                Font = new Font("Segoe UI", 10F, FontStyle.Bold),
                ForeColor = AppConstants.TextMuted,
                TextAlign = ContentAlignment.MiddleRight,
                Padding = new Padding(0, 8, 12, 0),
            };
            actionsFlow.Controls.Add(this.btnDelete);
            actionsFlow.Controls.Add(this.btnEdit);
            actionsFlow.Controls.Add(this.btnAdd);
            actionsFlow.Controls.Add(this.lblTotal);

            this.toolbarPanel.Controls.Add(this.searchBox);
            this.toolbarPanel.Controls.Add(actionsFlow);

            this.clientsHost = new Panel
            {
                Dock = DockStyle.Left,
                Width = 420,
                BackColor = AppConstants.ContentBg,
                Padding = new Padding(14, 6, 7, 8),
            };
            this.clientsGrid = BuildGrid();
            this.clientsGrid.SelectionChanged += this.ClientsGrid_SelectionChanged;
            this.clientsHost.Controls.Add(this.clientsGrid);

            this.detailHost = new Panel
            {
                Dock = DockStyle.Fill,
                BackColor = AppConstants.ContentBg,
                Padding = new Padding(7, 6, 14, 8),
            };

            this.detailHeader = new Panel
            {
                Dock = DockStyle.Top,
                Height = 58,
                BackColor = AppConstants.White,
            };
            this.detailHeader.Paint += (_, e) => { using var pen = new Pen(AppConstants.CardBorder); e.Graphics.DrawRectangle(pen, 0, 0, this.detailHeader.Width - 1, this.detailHeader.Height - 1); };

            this.lblClientName = new Label
            {
                Dock = DockStyle.Top,
                Height = 30,
                Text = "Select a client",
                Font = new Font("Segoe UI", 12F, FontStyle.Bold),
                ForeColor = AppConstants.TextDark,
                Padding = new Padding(12, 6, 0, 0),
            };
            this.lblClientContact = new Label
            {
                Dock = DockStyle.Top,
                Height = 24,
                Font = new Font("Segoe UI", 9F),
                ForeColor = AppConstants.TextMuted,
                Padding = new Padding(14, 0, 0, 0),
            };
            this.detailHeader.Controls.Add(this.lblClientContact);
            this.detailHeader.Controls.Add(this.lblClientName);

            // Detail tabs
            this.detailTabs = new TabControl
            {
                Dock = DockStyle.Fill,
                Font = new Font("Segoe UI", 9.5F),
                Padding = new Point(8, 6),
            };

            this.tabCases = new TabPage("Cases");
            this.casesGrid = BuildGrid();
            this.casesGrid.CellDoubleClick += this.CasesGrid_CellDoubleClick;
            this.tabCases.Controls.Add(this.casesGrid);

            this.tabDocuments = new TabPage("Documents");
            this.documentsToolbar = BuildMiniToolbar(out this.btnAddDocument, out this.btnOpenDocument, out this.btnDeleteDocument,
                "Add Document", "Open", "Delete",
                (s, e) => this.BtnAddDocument_Click(s, e),
                (s, e) => this.BtnOpenDocument_Click(s, e),
                (s, e) => this.BtnDeleteDocument_Click(s, e));
            this.documentsGrid = BuildGrid();
            this.documentsGrid.CellDoubleClick += (_, e) => { if (e.RowIndex >= 0) this.OpenSelectedDocument(); };
            this.tabDocuments.Controls.Add(this.documentsGrid);
            this.tabDocuments.Controls.Add(this.documentsToolbar);

            this.tabFees = new TabPage("Fee Ledger");
            this.feesToolbar = BuildMiniToolbar(out this.btnAddFee, out this.btnEditFee, out this.btnDeleteFee,
                "Add Fee", "Edit", "Delete",
                (s, e) => this.BtnAddFee_Click(s, e),
                (s, e) => this.BtnEditFee_Click(s, e),
                (s, e) => this.BtnDeleteFee_Click(s, e));
            this.feesGrid = BuildGrid();
            this.feesGrid.CellDoubleClick += (_, e) => { if (e.RowIndex >= 0) this.EditSelectedFee(); };
            this.tabFees.Controls.Add(this.feesGrid);
            this.tabFees.Controls.Add(this.feesToolbar);

            this.tabReport = new TabPage("Report");
            this.reportPanel = new Panel
            {
                Dock = DockStyle.Fill,
                BackColor = AppConstants.White,
                Padding = new Padding(20, 16, 20, 16),
            };
            this.lblReportCases = MakeReportLine("Total Cases", "0");
            this.lblReportActive = MakeReportLine("Active Cases", "0");
            this.lblReportDisposed = MakeReportLine("Disposed / Closed", "0");
            this.lblReportBilled = MakeReportLine("Total Billed", "₹ 0");
            this.lblReportPaid = MakeReportLine("Total Received", "₹ 0");
            this.lblReportOutstanding = MakeReportLine("Outstanding", "₹ 0");
            this.reportPanel.Controls.Add(this.lblReportOutstanding);
            this.reportPanel.Controls.Add(this.lblReportPaid);
            this.reportPanel.Controls.Add(this.lblReportBilled);
            this.reportPanel.Controls.Add(this.lblReportDisposed);
            this.reportPanel.Controls.Add(this.lblReportActive);
            this.reportPanel.Controls.Add(this.lblReportCases);
            this.tabReport.Controls.Add(this.reportPanel);

            this.detailTabs.TabPages.Add(this.tabCases);
            this.detailTabs.TabPages.Add(this.tabDocuments);
            this.detailTabs.TabPages.Add(this.tabFees);
            this.detailTabs.TabPages.Add(this.tabReport);

            this.detailHost.Controls.Add(this.detailTabs);
            this.detailHost.Controls.Add(this.detailHeader);

            this.statusBar = new Panel { Dock = DockStyle.Bottom, Height = 26, BackColor = AppConstants.SidebarDark };
            this.lblStatus = new Label
            {
                Dock = DockStyle.Fill,
                Text = "Ready.",
                ForeColor = AppConstants.SidebarText,
                Font = new Font("Segoe UI", 8.5F),
                TextAlign = ContentAlignment.MiddleLeft,
                Padding = new Padding(12, 0, 0, 0),
            };
            this.statusBar.Controls.Add(this.lblStatus);

            this.Controls.Add(this.detailHost);
            this.Controls.Add(this.clientsHost);
            this.Controls.Add(this.toolbarPanel);
            this.Controls.Add(this.statusBar);
            this.Controls.Add(this.headerPanel);

            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = AppConstants.ContentBg;
            this.Text = "Clients  -  TALROMEX";
            this.StartPosition = FormStartPosition.CenterParent;
            this.MinimumSize = new Size(1100, 680);
            this.Size = new Size(1220, 800);
            this.Load += this.ClientsForm_Load;
            this.ResumeLayout(true);
        }

        /// <summary>
        /// Every grid is read-only with single, full-row selection, so CurrentRow is always the one
        /// selected row whose Tag the handlers read.
        /// </summary>
        private static DataGridView BuildGrid()
        {
            var grid = new DataGridView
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
            };
            grid.ColumnHeadersDefaultCellStyle.BackColor = AppConstants.SidebarDark;
            grid.ColumnHeadersDefaultCellStyle.ForeColor = AppConstants.White;
            grid.ColumnHeadersDefaultCellStyle.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            grid.DefaultCellStyle.BackColor = AppConstants.White;
            grid.DefaultCellStyle.SelectionBackColor = AppConstants.SidebarSelected;
            grid.DefaultCellStyle.SelectionForeColor = AppConstants.White;
            grid.AlternatingRowsDefaultCellStyle.BackColor = Color.FromArgb(247, 249, 252);
            grid.RowTemplate.Height = 30;
            return grid;
        }

        /// <summary>
        /// Creates the three buttons through out parameters so the caller's fields receive them.
        /// The third button is coloured red, and each click handler is attached before the buttons
        /// are placed left to right.
        /// </summary>
        private static Panel BuildMiniToolbar(out Button primary, out Button secondary, out Button danger,
            string primaryText, string secondaryText, string dangerText,
            EventHandler primaryClick, EventHandler secondaryClick, EventHandler dangerClick)
        {
            var bar = new Panel
            {
                Dock = DockStyle.Top,
                Height = 42,
                BackColor = AppConstants.ContentBg,
                Padding = new Padding(0, 4, 0, 4),
            };
            var flow = new FlowLayoutPanel
            {
                Dock = DockStyle.Left,
                AutoSize = true,
                FlowDirection = FlowDirection.LeftToRight,
                WrapContents = false,
                BackColor = AppConstants.ContentBg,
            };
            primary = UiTheme.CreatePrimaryButton(primaryText, 130);
            secondary = UiTheme.CreateSecondaryButton(secondaryText, 90);
            danger = UiTheme.CreateSecondaryButton(dangerText, 90);
            danger.BackColor = AppConstants.AccentRed;

            primary.Click += primaryClick;
            secondary.Click += secondaryClick;
            danger.Click += dangerClick;

            flow.Controls.Add(primary);
            flow.Controls.Add(secondary);
            flow.Controls.Add(danger);
            bar.Controls.Add(flow);
            return bar;
        }

        /// <summary>
        /// Lines dock to the top, so each later-added label sits above the earlier ones. That is
        /// why reportPanel adds Outstanding first and Total Cases last, leaving Total Cases at the
        /// top.
        /// </summary>
        private static Label MakeReportLine(string caption, string value)
        {
            return new Label
            {
                Dock = DockStyle.Top,
                Height = 36,
                Text = caption + ":  " + value,
                Font = new Font("Segoe UI", 11F),
                ForeColor = AppConstants.TextDark,
                Padding = new Padding(0, 4, 0, 0),
            };
        }
    }
}
