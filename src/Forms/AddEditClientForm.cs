/*
 * Shows one dialog for both adding and editing a client: the fields are filled from the client
 * passed in, or left empty when none is given. On save, it trims every field and upper-cases PAN
 * and GSTIN. It then validates the result and either adds a new client, taking the id the store
 * returns, or updates the edited client under its existing id. Only then does it close with OK. A
 * validation message or a store exception leaves the dialog open so the user can correct the input
 * and try again.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Talromex.Models;
using Talromex.Services;
using Talromex.Utilities;

namespace Talromex.Forms;

/// <summary>
/// Adds a client, or edits the one given. The name is required and unique; a mobile or email,
/// when given, must be valid.
/// </summary>
public class AddEditClientForm : BaseForm
{
    private readonly IExceptionLogger _logger;
    private readonly ClientStore _clientStore;
    /// <summary>
    /// Null means add mode. Otherwise its ClientId is reused on save and passed to the
    /// duplicate-name check.
    /// </summary>
    private readonly ClientItem? _editing;
    private readonly TextBox txtName = UiTheme.CreateStyledTextBox();
    private readonly TextBox txtMobile = UiTheme.CreateStyledTextBox();
    private readonly TextBox txtEmail = UiTheme.CreateStyledTextBox();
    private readonly TextBox txtAddress = new TextBox { Multiline = true, ScrollBars = ScrollBars.Vertical };
    private readonly TextBox txtCity = UiTheme.CreateStyledTextBox();
    private readonly TextBox txtState = UiTheme.CreateStyledTextBox();
    private readonly TextBox txtPinCode = UiTheme.CreateStyledTextBox();
    private readonly TextBox txtPan = UiTheme.CreateStyledTextBox();
    private readonly TextBox txtGstin = UiTheme.CreateStyledTextBox();
    private readonly TextBox txtNotes = new TextBox { Multiline = true, ScrollBars = ScrollBars.Vertical };
    private readonly Button btnSave;

    /// <summary>The id of the client saved, set when the dialog closes with OK.</summary>
    public int SavedClientId { get; private set; }

    public AddEditClientForm(IExceptionLogger logger, ClientStore clientStore, ClientItem? editing = null)
    {
        _logger = logger;
        _clientStore = clientStore;
        _editing = editing;

        // The button caption and the dialog title both depend only on whether a client was passed
        // in.
        btnSave = UiTheme.CreatePrimaryButton(editing == null ? "Save Client" : "Update Client", 140);
        btnSave.Click += BtnSave_Click;
        // BuildDialog returns the grid that each field below is added to.
        var grid = UiTheme.BuildDialog(this, editing == null ? "Add Client" : "Edit Client", new Size(560, 560), btnSave);
        UiTheme.AddField(grid, "Name", txtName, required: true);
        UiTheme.AddField(grid, "Mobile", txtMobile);
        UiTheme.AddField(grid, "Email", txtEmail);
        UiTheme.AddField(grid, "Address", txtAddress, height: 60f);
        UiTheme.AddField(grid, "City", txtCity);
        UiTheme.AddField(grid, "State", txtState);
        UiTheme.AddField(grid, "PIN Code", txtPinCode);
        UiTheme.AddField(grid, "PAN", txtPan);
        UiTheme.AddField(grid, "GSTIN", txtGstin);
        UiTheme.AddField(grid, "Notes", txtNotes, height: 60f);

        // Only edit mode prefills. In add mode every box starts empty.
        if (editing != null)
        {
            txtName.Text = editing.Name;
            txtMobile.Text = editing.Mobile;
            txtEmail.Text = editing.Email;
            txtAddress.Text = editing.Address;
            txtCity.Text = editing.City;
            txtState.Text = editing.State;
            txtPinCode.Text = editing.PinCode;
            txtPan.Text = editing.Pan;
            txtGstin.Text = editing.Gstin;
            txtNotes.Text = editing.Notes;
        }
    }

    private void BtnSave_Click(object? sender, EventArgs e)
    {
        try
        {
            // ClientId 0 marks a new client; its real id comes back from Add.
            var item = new ClientItem
            {
                ClientId = _editing?.ClientId ?? 0,
                Name = txtName.Text.Trim(),
                Mobile = txtMobile.Text.Trim(),
                Email = txtEmail.Text.Trim(),
                Address = txtAddress.Text.Trim(),
                City = txtCity.Text.Trim(),
                State = txtState.Text.Trim(),
                PinCode = txtPinCode.Text.Trim(),
                Pan = txtPan.Text.Trim().ToUpperInvariant(),
                Gstin = txtGstin.Text.Trim().ToUpperInvariant(),
                Notes = txtNotes.Text.Trim(),
            };

            // Null means every rule passed. Otherwise it is the message of the first rule that
            // failed.
            var validation = Validate(item);
            if (validation != null)
            {
                MessageBox.Show(validation, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (_editing == null)
            {
                // Add returns the id assigned to the new client, which the caller reads through
                // SavedClientId.
                SavedClientId = _clientStore.Add(item);
            }
            else
            {
                _clientStore.Update(item);
                SavedClientId = item.ClientId;
            }

            // SavedClientId is set before the result, so it is valid by the time the caller sees
            // OK.
            DialogResult = DialogResult.OK;
            Close();
        }
        catch (Exception ex)
        {
            // The exception is logged under this form's name; the dialog stays open with the
            // user's input intact.
            _logger.Log(ex, nameof(AddEditClientForm));
            MessageBox.Show("Unable to save the client. Please try again.", Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Checks the rules in order and stops at the first failure. Mobile and email are checked only
    /// when non-blank, so empty values pass.
    /// </summary>
    private string? Validate(ClientItem c)
    {
        if (string.IsNullOrWhiteSpace(c.Name)) return "Client name is required.";
        // Passing the edited client's id lets a client keep its own name. In add mode the id is
        // null, so every existing client counts as a duplicate.
        if (_clientStore.ExistsByName(c.Name, _editing?.ClientId)) return $"A client named '{c.Name}' already exists.";
        if (!string.IsNullOrWhiteSpace(c.Mobile) && !ValidationHelper.IsValidIndianMobile(c.Mobile))
            return "Please enter a valid 10-digit Indian mobile number.";
        if (!string.IsNullOrWhiteSpace(c.Email) && !ValidationHelper.IsValidEmail(c.Email))
            return "Please enter a valid email address.";
        return null;
    }
}
