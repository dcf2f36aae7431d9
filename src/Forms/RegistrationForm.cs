/*
 * Collects advocate details and a registration key for this machine, and sends them to the
 * registration service. On success, it stores the machine id and the active registration in the
 * shared session, then opens the dashboard. The machine id is read once in the constructor and
 * reused for display, clipboard copy, demo key generation and registration. The input grid is
 * built in code: each field takes a label row and an input row in a six-column table.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Extensions.DependencyInjection;
using Talromex.Services;
using Talromex.Utilities;

namespace Talromex.Forms;

public class RegistrationForm : BaseForm
{
    private readonly IServiceProvider _services;
    private readonly IMachineService _machineService;
    private readonly IRegistrationService _registrationService;
    private readonly ILicenseService _licenseService;
    private readonly IExceptionLogger _logger;
    private readonly string _machineId;
    /// <summary>
    /// The first four columns share the width by percent; columns 4 and 5 are fixed at 108 and 112
    /// pixels to hold the machine-id buttons.
    /// </summary>
    private const int Cols = 6;
    private const int BtnCol1 = 4;
    private const int BtnCol2 = 5;

    private Panel headerPanel = null!;
    private Panel leftPanel = null!;
    private Panel rightPanel = null!;
    private Panel bottomPanel = null!;
    private Label logoLabel = null!;
    private TableLayoutPanel fieldsLayout = null!;
    private TextBox txtAdvocateName = null!;
    private TextBox txtMobile = null!;
    private TextBox txtEmail = null!;
    private TextBox txtBarCouncil = null!;
    private TextBox txtAddress = null!;
    private TextBox txtCity = null!;
    private TextBox txtState = null!;
    private TextBox txtPinCode = null!;
    private TextBox txtMachineId = null!;
    private TextBox txtRegistrationKey = null!;
    private Button btnRegister = null!;
    private Button btnExit = null!;
    private Button btnCopyMachineId = null!;
    private Button btnGenerateDemoKey = null!;

    public RegistrationForm(
        IServiceProvider services,
        IMachineService machineService,
        IRegistrationService registrationService,
        ILicenseService licenseService,
        IExceptionLogger logger)
    {
        _services = services;
        _machineService = machineService;
        _registrationService = registrationService;
        _licenseService = licenseService;
        _logger = logger;
        // Read before InitializeComponent and kept in a readonly field, so every handler works
        // with the same id.
        _machineId = machineService.GetMachineId();
        InitializeComponent();
        UiTheme.ApplyFormStyle(this);
    }

    private void RegistrationForm_Load(object? sender, EventArgs e)
    {
        txtMachineId.Text = _machineId;
    }

    private void BtnRegister_Click(object? sender, EventArgs e)
    {
        try
        {
            var (success, message) = _registrationService.Register(
                txtAdvocateName.Text, txtMobile.Text, txtEmail.Text, txtBarCouncil.Text,
                txtAddress.Text, txtCity.Text, txtState.Text, txtPinCode.Text,
                _machineId, txtRegistrationKey.Text);

            if (!success)
            {
                MessageBox.Show(message, "Registration", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Session values change only after a successful registration, and the stored
            // registration is re-read from the license service rather than built from the form's
            // inputs.
            ApplicationSession.MachineId = _machineId;
            ApplicationSession.CurrentRegistration = _licenseService.GetActiveRegistration(_machineId);

            MessageBox.Show(message, "Registration", MessageBoxButtons.OK, MessageBoxIcon.Information);
            var dashboard = _services.GetRequiredService<DashboardForm>();
            dashboard.Show();
            // This form is hidden, not closed; closing the dashboard later closes it through the
            // FormClosed handler.
            Hide();
            dashboard.FormClosed += (_, _) => Close();
        }
        catch (Exception ex)
        {
            _logger.Log(ex, nameof(RegistrationForm));
            MessageBox.Show("Registration failed. Please try again.", "Registration", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Ends the whole application, not just this form.
    /// </summary>
    private void BtnExit_Click(object? sender, EventArgs e) => Application.Exit();

    private void BtnCopyMachineId_Click(object? sender, EventArgs e)
    {
        Clipboard.SetText(_machineId);
        MessageBox.Show("Machine ID copied to clipboard.", "TALROMEX", MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    private void BtnGenerateDemoKey_Click(object? sender, EventArgs e)
    {
        txtRegistrationKey.Text = _licenseService.GenerateDemoKeyForMachine(_machineId);
    }

    /// <summary>
    /// Here `row` counts fields, not table rows, and two fields that share a row advance it once.
    /// Machine ID spans only columns 0 to 3, so its buttons fit in columns 4 and 5 of the same
    /// input row. The header is added to Controls last, so it docks first and spans the full width.
    /// </summary>
    private void InitializeComponent()
    {
        headerPanel = UiTheme.CreateHeaderPanel("TALROMEX Registration", 72);
        leftPanel = new Panel { Dock = DockStyle.Left, Width = 200, BackColor = AppConstants.DarkBlue };
        rightPanel = new Panel { Dock = DockStyle.Fill, Padding = new Padding(24, 20, 24, 12), BackColor = AppConstants.LightPanel };
        bottomPanel = new Panel { Dock = DockStyle.Bottom, Height = 58, BackColor = AppConstants.LightPanel };

        logoLabel = new Label
        {
            Text = "⚖\r\nTALROMEX", Dock = DockStyle.Fill, ForeColor = AppConstants.Gold,
            Font = new Font("Segoe UI", 20, FontStyle.Bold), TextAlign = ContentAlignment.MiddleCenter
        };
        leftPanel.Controls.Add(logoLabel);

        fieldsLayout = new TableLayoutPanel
        {
            Dock = DockStyle.Top, ColumnCount = Cols, AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            BackColor = AppConstants.LightPanel
        };
        for (var i = 0; i < 4; i++)
            fieldsLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25f));
        fieldsLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 108f));
        fieldsLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 112f));

        txtAdvocateName = CreateInput();
        txtMobile = CreateInput();
        txtEmail = CreateInput();
        txtBarCouncil = CreateInput();
        txtAddress = CreateInput(multiline: true, height: 52);
        txtCity = CreateInput();
        txtState = CreateInput();
        txtPinCode = CreateInput();
        txtMachineId = CreateInput(readOnly: true);
        txtRegistrationKey = CreateInput();

        var row = 0;
        AddField(row++, "Advocate Name", txtAdvocateName, 0, 6, required: true);
        AddField(row, "Mobile Number", txtMobile, 0, 3, required: true);
        AddField(row, "Email Address", txtEmail, 3, 3, required: true);
        row++;
        AddField(row++, "Bar Council Registration No.", txtBarCouncil, 0, 6, required: true);
        AddField(row++, "Office Address", txtAddress, 0, 6, required: true, inputHeight: 52);
        AddField(row, "City", txtCity, 0, 3, required: true);
        AddField(row, "State", txtState, 3, 3, required: true);
        row++;
        AddField(row++, "PIN Code", txtPinCode, 0, 3, required: true);
        btnCopyMachineId = CreateCompactButton("Copy ID");
        btnCopyMachineId.Click += BtnCopyMachineId_Click;
        btnGenerateDemoKey = CreateCompactButton("Demo Key");
        btnGenerateDemoKey.Click += BtnGenerateDemoKey_Click;
        var machineRow = AddField(row, "Machine ID", txtMachineId, 0, 4);
        fieldsLayout.Controls.Add(btnCopyMachineId, BtnCol1, machineRow);
        fieldsLayout.Controls.Add(btnGenerateDemoKey, BtnCol2, machineRow);
        row++;
        AddField(row++, "Registration Key", txtRegistrationKey, 0, 6, required: true);

        var hint = new Label
        {
            Text = "Obtain registration key TALROMEX-2026-XXXX-XXXX from vendor using Machine ID.",
            Dock = DockStyle.Top, AutoSize = true, ForeColor = Color.DimGray, Font = new Font("Segoe UI", 9),
            Padding = new Padding(6, 12, 6, 4), MaximumSize = new Size(680, 0)
        };

        rightPanel.Controls.Add(hint);
        rightPanel.Controls.Add(fieldsLayout);

        btnRegister = UiTheme.CreatePrimaryButton("Register", 140);
        btnExit = UiTheme.CreateSecondaryButton("Exit", 140);
        btnRegister.Click += BtnRegister_Click;
        btnExit.Click += BtnExit_Click;

        var panel = new FlowLayoutPanel
        {
            Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft,
            Padding = new Padding(24, 10, 24, 10)
        };
        panel.Controls.Add(btnExit);
        panel.Controls.Add(btnRegister);
        bottomPanel.Controls.Add(panel);

        SuspendLayout();
        ClientSize = new Size(920, 700);
        MinimumSize = new Size(880, 660);
        Controls.Add(rightPanel);
        Controls.Add(leftPanel);
        Controls.Add(bottomPanel);
        Controls.Add(headerPanel);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        Text = "TALROMEX Registration";
        Load += RegistrationForm_Load;
        ResumeLayout(true);
    }

    /// <summary>
    /// The 8-pixel bottom margin matches the inputs, so the buttons line up with the Machine ID
    /// box.
    /// </summary>
    private static Button CreateCompactButton(string text)
    {
        var button = UiTheme.CreateSecondaryButton(text, 100);
        button.Height = 30;
        button.Dock = DockStyle.Fill;
        button.Margin = new Padding(6, 0, 6, 8);
        button.Font = new Font("Segoe UI", 9, FontStyle.Bold);
        return button;
    }

    /// <summary>
    /// The box docks to fill its cell, so the row style set in EnsureRows decides its visible
    /// height.
    /// </summary>
    private static TextBox CreateInput(bool readOnly = false, bool multiline = false, int height = 30)
    {
        var box = UiTheme.CreateStyledTextBox(readOnly);
        box.Multiline = multiline;
        box.Height = height;
        box.Dock = DockStyle.Fill;
        return box;
    }

    /// <summary>
    /// Field f uses table rows 2f and 2f+1. For example, Machine ID is field 6, so its label sits
    /// in row 12 and its input in row 13, and 13 is returned for placing the buttons.
    /// </summary>
    private int AddField(int fieldIndex, string labelText, Control input, int col, int colSpan, bool required = false, int inputHeight = 30)
    {
        var labelRow = fieldIndex * 2;
        var inputRow = labelRow + 1;
        EnsureRows(inputRow, inputHeight);

        var label = UiTheme.CreateFieldLabel(labelText, required);
        label.Dock = DockStyle.Fill;
        label.Margin = new Padding(6, 6, 6, 0);
        label.TextAlign = ContentAlignment.BottomLeft;

        input.Margin = new Padding(6, 0, 6, 8);
        input.Dock = DockStyle.Fill;

        fieldsLayout.Controls.Add(label, col, labelRow);
        fieldsLayout.SetColumnSpan(label, colSpan);

        fieldsLayout.Controls.Add(input, col, inputRow);
        fieldsLayout.SetColumnSpan(input, colSpan);

        return inputRow;
    }

    /// <summary>
    /// Adds row styles in pairs: a 24-pixel label row and an input row of inputHeight plus 8 for
    /// the bottom margin.
    /// </summary>
    private void EnsureRows(int inputRow, int inputHeight)
    {
        while (fieldsLayout.RowStyles.Count <= inputRow)
        {
            var labelRow = fieldsLayout.RowStyles.Count;
            fieldsLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 24f));
            if (labelRow + 1 <= inputRow)
                fieldsLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, inputHeight + 8));
        }

        // Always resets the input row, so the latest call decides its height. For example, Office
        // Address (field 3) sets row 7 to 60.
        if (inputRow < fieldsLayout.RowStyles.Count)
            fieldsLayout.RowStyles[inputRow] = new RowStyle(SizeType.Absolute, inputHeight + 8);
    }
}
