/*
 * Shows a fee dialog with a fee type, an optional case from this client's cases, a description,
 * the amount, the amount paid and an optional due date. Editing prefills every control, matching
 * the case by id. On save, a positive amount is required; the form then builds a ClientFeeItem
 * (FeeId 0 when new) and passes it to AddFee or UpdateFee. A store exception is logged and
 * reported, and the dialog stays open.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Talromex.Models;
using Talromex.Services;
using Talromex.Utilities;

namespace Talromex.Forms;

/// <summary>
/// Adds a fee for a client, or edits one to record payments; the store sets the fee's status from
/// the amounts and the due date.
/// </summary>
public class ClientFeeForm : BaseForm
{
    private readonly IExceptionLogger _logger;
    private readonly ClientStore _clientStore;
    /// <summary>
    /// Fixed for the dialog's lifetime. Every saved fee belongs to this client, and the case list
    /// is filtered by it.
    /// </summary>
    private readonly int _clientId;
    private readonly ClientFeeItem? _fee;
    private readonly ComboBox cboFeeType = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
    private readonly ComboBox cboCase = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
    private readonly TextBox txtDescription = new TextBox { Multiline = true, ScrollBars = ScrollBars.Vertical };
    /// <summary>
    /// NumericUpDown's default Minimum of 0 keeps both amounts from going negative.
    /// </summary>
    private readonly NumericUpDown numAmount = new NumericUpDown { DecimalPlaces = 2, Maximum = 999999999m, ThousandsSeparator = true };
    private readonly NumericUpDown numPaid = new NumericUpDown { DecimalPlaces = 2, Maximum = 999999999m, ThousandsSeparator = true };
    /// <summary>
    /// An unchecked box means "no due date" and is saved as null.
    /// </summary>
    private readonly DateTimePicker dtpDueDate = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "dd MMM yyyy", ShowCheckBox = true, Checked = false };
    private readonly Button btnSave;

    public ClientFeeForm(IExceptionLogger logger, ClientStore clientStore, CaseStore caseStore, int clientId, ClientFeeItem? fee = null)
    {
        _logger = logger;
        _clientStore = clientStore;
        _clientId = clientId;
        _fee = fee;

        btnSave = UiTheme.CreatePrimaryButton(fee == null ? "Save Fee" : "Update Fee", 130);
        btnSave.Click += BtnSave_Click;
        var grid = UiTheme.BuildDialog(this, fee == null ? "Add Fee" : "Edit Fee", new Size(520, 380), btnSave);

        cboFeeType.Items.AddRange(ClientStore.FeeTypes);
        cboFeeType.SelectedIndex = 0;
        // Index 0 stands for no case; the others are this client's cases.
        cboCase.Items.Add(new CaseOption(null, "(No case)"));
        // caseStore is used only here. All cases are loaded and narrowed to this client in memory.
        foreach (var c in caseStore.GetAll().Where(c => c.ClientId == clientId))
            cboCase.Items.Add(new CaseOption(c.CaseId, string.IsNullOrWhiteSpace(c.Title) ? c.CaseNumber : c.CaseNumber + "  -  " + c.Title));
        cboCase.SelectedIndex = 0;

        UiTheme.AddField(grid, "Fee Type", cboFeeType, required: true);
        UiTheme.AddField(grid, "Case", cboCase);
        UiTheme.AddField(grid, "Description", txtDescription, height: 56f);
        UiTheme.AddField(grid, "Amount (₹)", numAmount, required: true);
        UiTheme.AddField(grid, "Amount Paid (₹)", numPaid);
        UiTheme.AddField(grid, "Due Date", dtpDueDate);

        if (fee != null)
        {
            cboFeeType.SelectedItem = fee.FeeType;
            // The lookup is by id. A fee with no case matches the first option, whose CaseId is
            // also null. A case id not among this client's cases falls back to that same option.
            cboCase.SelectedItem = cboCase.Items.Cast<CaseOption>().FirstOrDefault(o => o.CaseId == fee.CaseId) ?? cboCase.Items[0];
            txtDescription.Text = fee.Description;
            // Clamped because setting Value above Maximum throws. An amount of 1,500,000,000 shows
            // as 999,999,999.
            numAmount.Value = Math.Min(numAmount.Maximum, fee.Amount);
            numPaid.Value = Math.Min(numPaid.Maximum, fee.PaidAmount);
            if (fee.DueDate.HasValue)
            {
                dtpDueDate.Value = fee.DueDate.Value;
                dtpDueDate.Checked = true;
            }
        }
    }

    private void BtnSave_Click(object? sender, EventArgs e)
    {
        // Only the amount is checked here. Since the minimum is 0, a value of 0 is the one case
        // rejected. The paid amount is not compared with it.
        if (numAmount.Value <= 0)
        {
            MessageBox.Show("Please enter the fee amount.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }

        try
        {
            var item = new ClientFeeItem
            {
                FeeId = _fee?.FeeId ?? 0,
                ClientId = _clientId,
                CaseId = (cboCase.SelectedItem as CaseOption)?.CaseId,
                FeeType = cboFeeType.SelectedItem as string ?? string.Empty,
                Description = txtDescription.Text.Trim(),
                Amount = numAmount.Value,
                PaidAmount = numPaid.Value,
                DueDate = dtpDueDate.Checked ? dtpDueDate.Value.Date : (DateTime?)null,
            };

            if (_fee == null)
                _clientStore.AddFee(item);
            else
                _clientStore.UpdateFee(item);

            DialogResult = DialogResult.OK;
            Close();
        }
        catch (Exception ex)
        {
            _logger.Log(ex, nameof(ClientFeeForm));
            MessageBox.Show("Unable to save the fee. Please try again.", Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// A case entry for the combo box. ToString returns Label because the ComboBox shows each
    /// item's ToString. A null CaseId stands for the "(No case)" entry.
    /// </summary>
    private sealed class CaseOption
    {
        public CaseOption(int? caseId, string label)
        {
            CaseId = caseId;
            Label = label;
        }

        public int? CaseId { get; }

        public string Label { get; }

        public override string ToString() => Label;
    }
}
