/*
 * Collects the details of a court case in a Windows Forms dialog, validates them and saves them to
 * CaseStore, either as a new case or as an update to an existing one. Edit mode starts when
 * ConfigureForEdit is called before the form loads; the Load handler then fills the drop-down
 * lists from CaseStore, loads the client picker and copies the edited case into the controls.
 * Saving builds a CaseItem from the controls, checks required fields and case-number uniqueness,
 * then adds or updates it. The client picker links the case to a ClientStore record and locks the
 * mobile and email boxes to that client's values. InitializeComponent builds the whole UI in code,
 * laying rows into a four-column grid through Section, Pair and Wide, which share the _row
 * counter.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Talromex.Models;
using Talromex.Services;
using Talromex.Utilities;

namespace Talromex.Forms;

public class AddCaseForm : BaseForm
{
    private readonly IExceptionLogger _logger;
    private readonly CaseStore _caseStore;
    private readonly ClientStore _clientStore;
    /// <summary>
    /// Null means add mode; a value switches the headings in Load, the store call in Save and the
    /// behaviour of Reset.
    /// </summary>
    private CaseItem? _editing;
    /// <summary>
    /// Index of the next free grid row; Section, Pair and Wide each place controls at this row and
    /// then advance it.
    /// </summary>
    private int _row;
    private System.ComponentModel.IContainer? components = null;
    private Panel headerPanel = null!;
    private Label lblHeading = null!;
    private Label lblSubHeading = null!;
    private Panel contentPanel = null!;
    private Panel card = null!;
    private TableLayoutPanel grid = null!;
    private TextBox txtCnr = null!;
    private ComboBox cboCaseType = null!;
    private TextBox txtCaseNumber = null!;
    private ComboBox cboCourt = null!;
    private DateTimePicker dtpFilingDate = null!;
    private DateTimePicker dtpRegistrationDate = null!;
    private TextBox txtBench = null!;
    private TextBox txtJudge = null!;
    private TextBox txtPetitioner = null!;
    private TextBox txtRespondent = null!;
    private ComboBox cboAppearingFor = null!;
    private TextBox txtOpposingCounsel = null!;
    private TextBox txtTitle = null!;
    private TextBox txtActsSections = null!;
    private TextBox txtSubject = null!;
    private ComboBox cboStage = null!;
    private ComboBox cboStatus = null!;
    private ComboBox cboPriority = null!;
    private DateTimePicker dtpNextHearing = null!;
    private ComboBox cboClient = null!;
    private Button btnNewClient = null!;
    private TextBox txtClientMobile = null!;
    private TextBox txtClientEmail = null!;
    private TextBox txtRemarks = null!;
    private Panel buttonBar = null!;
    private Button btnSave = null!;
    private Button btnReset = null!;
    private Panel statusBar = null!;
    private Label lblStatus = null!;

    public AddCaseForm(IExceptionLogger logger, CaseStore caseStore, ClientStore clientStore)
    {
        _logger = logger;
        _caseStore = caseStore;
        _clientStore = clientStore;
        InitializeComponent();
        // Wired after InitializeComponent because the controls only exist once it has run.
        btnNewClient.Click += BtnNewClient_Click;
        cboClient.SelectedIndexChanged += CboClient_SelectedIndexChanged;
    }

    /// <summary>
    /// Load reads _editing to fill the fields, so this must be called before the form is shown;
    /// calling it later changes only the window title.
    /// </summary>
    public void ConfigureForEdit(CaseItem item)
    {
        _editing = item;
        Text = "Edit Case  -  TALROMEX";
    }

    // ---- form lifecycle -----------------------------------------------------

    private void AddCaseForm_Load(object? sender, EventArgs e)
    {
        try
        {
            // The lists are filled before PopulateForEdit runs, because assigning SelectedItem
            // needs the matching entry to already be present.
            cboCaseType.Items.AddRange(CaseStore.CaseTypes);
            cboCourt.Items.AddRange(CaseStore.Courts);
            cboAppearingFor.Items.AddRange(CaseStore.AppearingForParties);
            cboStage.Items.AddRange(CaseStore.Stages);
            cboStatus.Items.AddRange(CaseStore.Statuses);
            cboPriority.Items.AddRange(CaseStore.Priorities);
            cboPriority.SelectedItem = "Normal";

            // Loaded before PopulateForEdit so SelectClient can find the linked client among the
            // picker items.
            LoadClientPicker();

            if (_editing != null)
            {
                lblHeading.Text = "✏️  Edit Case";
                lblSubHeading.Text = $"Editing case '{_editing.CaseNumber}'";
                btnSave.Text = "Update Case";
                PopulateForEdit(_editing);
            }
            else
            {
                var advocate = ApplicationSession.CurrentRegistration;
                if (advocate != null)
                {
                    lblSubHeading.Text = $"Register a new matter for {advocate.AdvocateName}";
                }
            }

            // The card is otherwise sized only by the Resize event, so it is sized once here
            // before the form first appears.
            AddCaseForm_Resize(this, EventArgs.Empty);
        }
        catch (Exception ex)
        {
            // Failures are only logged; the form stays open, possibly with some lists or fields
            // left unfilled.
            _logger.Log(ex, nameof(AddCaseForm));
        }
    }

    // ---- save / reset -------------------------------------------------------

    private void BtnSave_Click(object? sender, EventArgs e)
    {
        try
        {
            // Validation and the duplicate check both work on the trimmed values built here, not
            // on the raw control text.
            var item = BuildCaseItem();
            var caption = _editing == null ? "Add Case" : "Edit Case";

            var validation = Validate(item);
            if (validation != null)
            {
                lblStatus.Text = validation;
                MessageBox.Show(validation, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // In edit mode the edited case's CaseId is passed to Exists along with the number.
            var duplicate = _editing == null
                ? _caseStore.Exists(item.CaseNumber)
                : _caseStore.Exists(item.CaseNumber, _editing.CaseId);

            if (duplicate)
            {
                var message = $"A case with number '{item.CaseNumber}' already exists.";
                lblStatus.Text = message;
                MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (_editing != null)
            {
                // BuildCaseItem never sets CaseId, so the edited case's id is copied across for
                // Update to act on.
                item.CaseId = _editing.CaseId;
                _caseStore.Update(item);
                lblStatus.Text = $"Case '{item.CaseNumber}' updated successfully.";
                MessageBox.Show("Case updated successfully.", caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
                // Edit mode closes with OK, while add mode stays open and clears itself so the
                // next case can be entered.
                DialogResult = DialogResult.OK;
                Close();
                return;
            }

            _caseStore.Add(item);
            lblStatus.Text = $"Case '{item.CaseNumber}' saved successfully.";
            MessageBox.Show("Case saved successfully.", caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
            ResetForm();
        }
        catch (Exception ex)
        {
            _logger.Log(ex, nameof(AddCaseForm));
            MessageBox.Show("Unable to save the case. Please try again.", "Add Case",
                MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    private void BtnReset_Click(object? sender, EventArgs e)
    {
        // In edit mode Reset restores the stored values of the edited case instead of blanking the
        // form.
        if (_editing != null)
        {
            PopulateForEdit(_editing);
        }
        else
        {
            ResetForm();
        }
    }

    // ---- form population ----------------------------------------------------

    private void PopulateForEdit(CaseItem c)
    {
        txtCnr.Text = c.CnrNumber;
        txtCaseNumber.Text = c.CaseNumber;
        cboCaseType.SelectedItem = c.CaseType;
        cboCourt.SelectedItem = c.Court;
        SetDate(dtpFilingDate, c.FilingDate);
        SetDate(dtpRegistrationDate, c.RegistrationDate);
        txtBench.Text = c.Bench;
        txtJudge.Text = c.Judge;
        txtPetitioner.Text = c.Petitioner;
        txtRespondent.Text = c.Respondent;
        cboAppearingFor.SelectedItem = c.AppearingFor;
        txtOpposingCounsel.Text = c.OpposingCounsel;
        txtTitle.Text = c.Title;
        txtActsSections.Text = c.ActsAndSections;
        txtSubject.Text = c.Subject;
        cboStage.SelectedItem = c.Stage;
        cboStatus.SelectedItem = c.Status;
        cboPriority.SelectedItem = string.IsNullOrWhiteSpace(c.Priority) ? "Normal" : c.Priority;
        SetDate(dtpNextHearing, c.NextHearing);
        // The case's own mobile and email are written first; if SelectClient finds a linked
        // client, ApplyClientSelection overwrites them with that client's stored values and locks
        // the boxes.
        txtClientMobile.Text = c.ClientMobile;
        txtClientEmail.Text = c.ClientEmail;
        SelectClient(c.ClientId, c.ClientName);
        txtRemarks.Text = c.Remarks;
        lblStatus.Text = "Ready.";
    }

    /// <summary>
    /// An unchecked picker stands for a missing date; when the value is null, the picker's Value is
    /// left unchanged and only its check box is cleared.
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

    /// <summary>
    /// Example: petitioner "A", respondent "B" and a blank title give the title "A vs. B"; if
    /// either party is blank, the title stays empty. Unselected combos yield empty strings, which
    /// Validate rejects for the required ones. Dates keep only their date part.
    /// </summary>
    private CaseItem BuildCaseItem()
    {
        var petitioner = txtPetitioner.Text.Trim();
        var respondent = txtRespondent.Text.Trim();
        var title = txtTitle.Text.Trim();
        if (string.IsNullOrWhiteSpace(title) && petitioner.Length > 0 && respondent.Length > 0)
        {
            title = $"{petitioner} vs. {respondent}";
        }

        return new CaseItem
        {
            ClientId = GetSelectedClientId(),
            CnrNumber = txtCnr.Text.Trim(),
            CaseNumber = txtCaseNumber.Text.Trim(),
            CaseType = cboCaseType.SelectedItem as string ?? string.Empty,
            FilingDate = dtpFilingDate.Checked ? dtpFilingDate.Value.Date : (DateTime?)null,
            RegistrationDate = dtpRegistrationDate.Checked ? dtpRegistrationDate.Value.Date : (DateTime?)null,
            Court = cboCourt.SelectedItem as string ?? string.Empty,
            Bench = txtBench.Text.Trim(),
            Judge = txtJudge.Text.Trim(),
            Title = title,
            Petitioner = petitioner,
            Respondent = respondent,
            AppearingFor = cboAppearingFor.SelectedItem as string ?? string.Empty,
            OpposingCounsel = txtOpposingCounsel.Text.Trim(),
            ActsAndSections = txtActsSections.Text.Trim(),
            Subject = txtSubject.Text.Trim(),
            Stage = cboStage.SelectedItem as string ?? string.Empty,
            Status = cboStatus.SelectedItem as string ?? string.Empty,
            Priority = cboPriority.SelectedItem as string ?? "Normal",
            NextHearing = dtpNextHearing.Checked ? dtpNextHearing.Value.Date : (DateTime?)null,
            ClientName = GetClientNameForSave(),
            ClientMobile = txtClientMobile.Text.Trim(),
            ClientEmail = txtClientEmail.Text.Trim(),
            Remarks = txtRemarks.Text.Trim()
        };
    }

    // ---- client selection ---------------------------------------------------

    private void LoadClientPicker()
    {
        cboClient.Items.Clear();
        // Index 0 is always this null-id entry, so selecting index 0 means the case has no linked
        // client.
        cboClient.Items.Add(new ClientOption(null, "(No client linked)"));
        foreach (var client in _clientStore.GetAll())
        {
            cboClient.Items.Add(new ClientOption(client.ClientId, client.Name));
        }
        cboClient.SelectedIndex = 0;
    }

    /// <summary>
    /// Selects the picker entry whose ClientId matches; when there is no id or no match, it falls
    /// back to the unlinked entry and unlocks the contact boxes.
    /// </summary>
    private void SelectClient(int? clientId, string? fallbackName)
    {
        if (clientId.HasValue)
        {
            for (int i = 0; i < cboClient.Items.Count; i++)
            {
                if (cboClient.Items[i] is ClientOption option && option.ClientId == clientId)
                {
                    // When the index is already i, no change event fires, so the selection is
                    // applied explicitly as well.
                    cboClient.SelectedIndex = i;
                    ApplyClientSelection();
                    return;
                }
            }
        }
        // Index 0 may already be selected, in which case no event fires; the boxes are therefore
        // unlocked here directly.
        cboClient.SelectedIndex = 0;
        UpdateClientFieldsEditable(true);
    }

    private void CboClient_SelectedIndexChanged(object? sender, EventArgs e) => ApplyClientSelection();

    private void ApplyClientSelection()
    {
        var clientId = GetSelectedClientId();
        if (clientId == null)
        {
            UpdateClientFieldsEditable(true);
            return;
        }

        var client = _clientStore.GetById(clientId.Value);
        // If the client is no longer in the store, the contact boxes keep their current text and
        // read-only state.
        if (client == null) return;

        txtClientMobile.Text = client.Mobile;
        txtClientEmail.Text = client.Email;
        UpdateClientFieldsEditable(false);
    }

    private void UpdateClientFieldsEditable(bool editable)
    {
        txtClientMobile.ReadOnly = !editable;
        txtClientEmail.ReadOnly = !editable;
        txtClientMobile.BackColor = editable ? AppConstants.White : AppConstants.LightPanel;
        txtClientEmail.BackColor = editable ? AppConstants.White : AppConstants.LightPanel;
    }

    private void BtnNewClient_Click(object? sender, EventArgs e)
    {
        using var dialog = new AddEditClientForm(_logger, _clientStore, null);
        if (dialog.ShowDialog(this) != DialogResult.OK) return;

        // The list is reloaded so the new client appears, then selected by the id the dialog
        // reports.
        LoadClientPicker();
        SelectClient(dialog.SavedClientId, string.Empty);
    }

    private int? GetSelectedClientId() => (cboClient.SelectedItem as ClientOption)?.ClientId;

    /// <summary>
    /// The saved name comes from ClientStore at save time rather than from the combo label.
    /// </summary>
    private string GetClientNameForSave()
    {
        var clientId = GetSelectedClientId();
        if (clientId == null) return string.Empty;
        return _clientStore.GetById(clientId.Value)?.Name ?? string.Empty;
    }

    /// <summary>
    /// The ComboBox displays each item through ToString, so Label is the visible text while
    /// ClientId is carried alongside it.
    /// </summary>
    private sealed class ClientOption
    {
        public int? ClientId { get; }
        public string Label { get; }

        public ClientOption(int? clientId, string label)
        {
            ClientId = clientId;
            Label = label;
        }

        public override string ToString() => Label;
    }

    // ---- validation ---------------------------------------------------------

    private static string? Validate(CaseItem c)
    {
        if (string.IsNullOrWhiteSpace(c.CaseType)) return "Please select a case type.";
        if (string.IsNullOrWhiteSpace(c.CaseNumber)) return "Case / registration number is required.";
        if (string.IsNullOrWhiteSpace(c.Court)) return "Please select a court.";
        if (string.IsNullOrWhiteSpace(c.Petitioner)) return "Petitioner / appellant / plaintiff name is required.";
        if (string.IsNullOrWhiteSpace(c.Respondent)) return "Respondent / defendant name is required.";
        if (string.IsNullOrWhiteSpace(c.AppearingFor)) return "Please select the party you are appearing for.";
        if (string.IsNullOrWhiteSpace(c.Stage)) return "Please select a stage.";
        if (string.IsNullOrWhiteSpace(c.Status)) return "Please select a status.";
        if (!string.IsNullOrWhiteSpace(c.ClientMobile) && !ValidationHelper.IsValidIndianMobile(c.ClientMobile))
        {
            return "Please enter a valid 10-digit Indian mobile number for the client.";
        }
        if (!string.IsNullOrWhiteSpace(c.ClientEmail) && !ValidationHelper.IsValidEmail(c.ClientEmail))
        {
            return "Please enter a valid client email address.";
        }
        return null;
    }

    private void ResetForm()
    {
        foreach (var tb in new[] { txtCnr, txtCaseNumber, txtBench, txtJudge, txtPetitioner, txtRespondent,
                                   txtOpposingCounsel, txtTitle, txtActsSections, txtSubject,
                                   txtClientMobile, txtClientEmail, txtRemarks })
        {
            tb.Clear();
        }
        cboCaseType.SelectedIndex = -1;
        cboCourt.SelectedIndex = -1;
        cboAppearingFor.SelectedIndex = -1;
        cboStage.SelectedIndex = -1;
        cboStatus.SelectedIndex = -1;
        cboPriority.SelectedItem = "Normal";
        // This may fire SelectedIndexChanged; the explicit unlock below covers the case where
        // index 0 was already selected.
        cboClient.SelectedIndex = 0;
        UpdateClientFieldsEditable(true);
        dtpFilingDate.Checked = false;
        dtpRegistrationDate.Checked = false;
        dtpNextHearing.Checked = false;
        lblStatus.Text = "Ready.";
        txtCnr.Focus();
    }

    // =========================================================================
    // UI construction
    // =========================================================================

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Windows Forms docks controls in reverse order of addition, so the header (added last) takes
    /// the top first, then the status bar and button bar take the bottom, and contentPanel fills
    /// what remains.
    /// </summary>
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        SuspendLayout();

        // Header
        headerPanel = new Panel { Dock = DockStyle.Top, Height = 56, BackColor = AppConstants.SidebarDark };
        lblHeading = new Label
        {
            Text = "➕  Add New Case",
            Dock = DockStyle.Top,
            Height = 32,
            ForeColor = AppConstants.White,
            Font = new Font("Segoe UI", 13F, FontStyle.Bold),
            Padding = new Padding(16, 6, 0, 0)
        };
        lblSubHeading = new Label
        {
            Text = "Register a new matter in your case portfolio",
            Dock = DockStyle.Top,
            Height = 20,
            ForeColor = AppConstants.SidebarText,
            Font = new Font("Segoe UI", 8.5F, FontStyle.Regular),
            Padding = new Padding(18, 0, 0, 0)
        };
        headerPanel.Controls.Add(lblSubHeading);
        headerPanel.Controls.Add(lblHeading);

        // Two-column field grid: every field row is [Label][Input][Label][Input].
        grid = new TableLayoutPanel
        {
            Dock = DockStyle.Top,
            ColumnCount = 4,
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            BackColor = AppConstants.White,
            Padding = new Padding(14, 10, 14, 12)
        };
        grid.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 132F));
        grid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
        grid.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 132F));
        grid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));

        txtCnr = CreateInput();
        cboCaseType = CreateCombo();
        txtCaseNumber = CreateInput();
        cboCourt = CreateCombo();
        dtpFilingDate = CreateDate();
        dtpRegistrationDate = CreateDate();
        txtBench = CreateInput();
        txtJudge = CreateInput();
        txtPetitioner = CreateInput();
        txtRespondent = CreateInput();
        cboAppearingFor = CreateCombo();
        txtOpposingCounsel = CreateInput();
        txtTitle = CreateInput();
        txtActsSections = CreateInput(multiline: true);
        txtSubject = CreateInput(multiline: true);
        cboStage = CreateCombo();
        cboStatus = CreateCombo();
        cboPriority = CreateCombo();
        dtpNextHearing = CreateDate();

        cboClient = CreateCombo();
        btnNewClient = UiTheme.CreateSecondaryButton("+ New", 72);
        txtClientMobile = CreateInput();
        txtClientEmail = CreateInput();
        txtRemarks = CreateInput(multiline: true);

        _row = 0;
        Section("Case Identification");
        Pair("CNR Number", txtCnr, false, "Case Type", cboCaseType, true);
        Pair("Case / Reg. No.", txtCaseNumber, true, "Court", cboCourt, true);
        Pair("Filing Date", dtpFilingDate, false, "Registration Date", dtpRegistrationDate, false);
        Pair("Bench / Hall", txtBench, false, "Presiding Judge", txtJudge, false);

        Section("Parties");
        Pair("Petitioner", txtPetitioner, true, "Respondent", txtRespondent, true);
        Pair("Appearing For", cboAppearingFor, true, "Opp. Counsel", txtOpposingCounsel, false);

        Section("Case Details");
        Wide("Case Title", txtTitle, false);
        Wide("Acts & Sections", txtActsSections, false, 42);
        Wide("Subject", txtSubject, false, 42);
        Pair("Stage", cboStage, true, "Status", cboStatus, true);
        Pair("Priority", cboPriority, false, "Next Hearing", dtpNextHearing, false);

        Section("Client & Notes");
        var clientRow = new Panel { Dock = DockStyle.Fill, BackColor = AppConstants.White };
        cboClient.Dock = DockStyle.Fill;
        btnNewClient.Dock = DockStyle.Right;
        btnNewClient.Margin = new Padding(4, 0, 0, 0);
        clientRow.Controls.Add(cboClient);
        clientRow.Controls.Add(btnNewClient);
        Pair("Select Client", clientRow, false, "Client Mobile", txtClientMobile, false);
        Wide("Client Email", txtClientEmail, false);
        Wide("Remarks", txtRemarks, false, 48);

        card = new Panel { Dock = DockStyle.Top, BackColor = AppConstants.White, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Margin = new Padding(0) };
        card.Paint += (_, e) => { using var pen = new Pen(AppConstants.CardBorder); e.Graphics.DrawRectangle(pen, 0, 0, card.Width - 1, card.Height - 1); };
        card.Controls.Add(grid);

        contentPanel = new Panel { Dock = DockStyle.Fill, BackColor = AppConstants.ContentBg, Padding = new Padding(16, 12, 16, 8), AutoScroll = true };
        contentPanel.Controls.Add(card);

        // Button bar
        buttonBar = new Panel { Dock = DockStyle.Bottom, Height = 56, BackColor = AppConstants.ContentBg };
        btnSave = UiTheme.CreatePrimaryButton("Save Case", 140);
        btnReset = UiTheme.CreateSecondaryButton("Reset", 140);
        btnSave.Click += BtnSave_Click;
        btnReset.Click += BtnReset_Click;

        var buttons = new FlowLayoutPanel
        {
            Dock = DockStyle.Fill,
            FlowDirection = FlowDirection.RightToLeft,
            Padding = new Padding(16, 9, 16, 9),
            BackColor = AppConstants.ContentBg
        };
        buttons.Controls.Add(btnReset);
        buttons.Controls.Add(btnSave);
        buttonBar.Controls.Add(buttons);

        // Status bar
        statusBar = new Panel { Dock = DockStyle.Bottom, Height = 24, BackColor = AppConstants.SidebarDark };
        lblStatus = new Label
        {
            Dock = DockStyle.Fill,
            Text = "Ready.",
            ForeColor = AppConstants.SidebarText,
            Font = new Font("Segoe UI", 8.5F),
            TextAlign = ContentAlignment.MiddleLeft,
            Padding = new Padding(12, 0, 0, 0)
        };
        statusBar.Controls.Add(lblStatus);

        Controls.Add(contentPanel);
        Controls.Add(buttonBar);
        Controls.Add(statusBar);
        Controls.Add(headerPanel);

        AutoScaleMode = AutoScaleMode.Font;
        BackColor = AppConstants.ContentBg;
        Text = "Add Case  -  TALROMEX";
        StartPosition = FormStartPosition.CenterParent;
        MinimumSize = new Size(720, 520);
        Size = new Size(900, 640);
        Load += AddCaseForm_Load;
        Resize += AddCaseForm_Resize;

        ResumeLayout(true);
    }

    private void AddCaseForm_Resize(object? sender, EventArgs e)
    {
        // Guards against a Resize raised before the card and content panel exist. Example: a
        // content client width of 600 minus 32 of padding gives 568, which is raised to 640; the
        // AutoScroll content panel then scrolls horizontally.
        if (card == null || contentPanel == null) return;
        // Keep the card filling the available width of the content area.
        int width = Math.Max(640, contentPanel.ClientSize.Width - contentPanel.Padding.Horizontal);
        card.Width = width;
    }

    /// <summary>Adds a full-width section heading row to the grid.</summary>
    private void Section(string title)
    {
        // Each row adds one RowStyle, so style index and _row stay in step across Section, Pair
        // and Wide.
        grid.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
        var heading = new Label
        {
            Text = title,
            Dock = DockStyle.Fill,
            Font = new Font("Segoe UI Semibold", 10.5F, FontStyle.Bold),
            ForeColor = AppConstants.SidebarSelected,
            TextAlign = ContentAlignment.BottomLeft,
            Margin = new Padding(2, 6, 2, 2)
        };
        grid.Controls.Add(heading, 0, _row);
        // Spans all four columns so the heading runs across both label/input pairs.
        grid.SetColumnSpan(heading, 4);
        _row++;
    }

    /// <summary>Adds a row with two label+input pairs.</summary>
    private void Pair(string label1, Control input1, bool req1, string label2, Control input2, bool req2)
    {
        // Inputs go in columns 1 and 3, beside their labels in columns 0 and 2; the required flags
        // are passed only to the labels.
        grid.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
        PlaceLabel(label1, req1, 0);
        PlaceInput(input1, 1, 1);
        PlaceLabel(label2, req2, 2);
        PlaceInput(input2, 3, 1);
        _row++;
    }

    /// <summary>Adds a full-width label+input row.</summary>
    private void Wide(string label, Control input, bool required, int height = 30)
    {
        // The input spans columns 1 to 3; a larger height such as 42 or 48 gives multiline boxes
        // room for more than one line.
        grid.RowStyles.Add(new RowStyle(SizeType.Absolute, height));
        PlaceLabel(label, required, 0);
        PlaceInput(input, 1, 3);
        _row++;
    }

    private void PlaceLabel(string text, bool required, int col)
    {
        var label = UiTheme.CreateFieldLabel(text, required);
        label.AutoSize = false;
        label.Dock = DockStyle.Fill;
        label.TextAlign = ContentAlignment.MiddleLeft;
        label.Margin = new Padding(2, 0, 6, 4);
        // Docking to fill the cell with a middle-left alignment keeps each label vertically
        // centred against its input.
        grid.Controls.Add(label, col, _row);
    }

    private void PlaceInput(Control input, int col, int span)
    {
        input.Dock = DockStyle.Fill;
        input.Margin = new Padding(0, 2, 10, 4);
        grid.Controls.Add(input, col, _row);
        // Column span is set only for wide inputs; paired inputs keep the default single column.
        if (span > 1) grid.SetColumnSpan(input, span);
    }

    private static TextBox CreateInput(bool multiline = false)
    {
        var tb = UiTheme.CreateStyledTextBox(false);
        tb.Multiline = multiline;
        // Vertical scroll bars are added only to multiline boxes, where text can exceed the fixed
        // row height.
        if (multiline) tb.ScrollBars = ScrollBars.Vertical;
        return tb;
    }

    /// <summary>
    /// DropDownList stops free typing, so SelectedItem is always a listed entry or null.
    /// </summary>
    private static ComboBox CreateCombo()
    {
        return new ComboBox
        {
            DropDownStyle = ComboBoxStyle.DropDownList,
            FlatStyle = FlatStyle.Flat,
            Font = new Font("Segoe UI", 9.5F)
        };
    }

    /// <summary>
    /// With a check box that starts cleared, optional dates begin empty and map to null in
    /// BuildCaseItem until the user ticks them.
    /// </summary>
    private static DateTimePicker CreateDate()
    {
        return new DateTimePicker
        {
            Format = DateTimePickerFormat.Short,
            Font = new Font("Segoe UI", 9.5F),
            ShowCheckBox = true,
            Checked = false
        };
    }
}
