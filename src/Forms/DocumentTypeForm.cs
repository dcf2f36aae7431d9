/*
 * Shows a small dialog with ClientStore.DocumentTypes in a drop-down, the first preselected, and a
 * description box. The OK button's DialogResult closes the dialog, after which the caller reads
 * SelectedType and Description.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Talromex.Services;
using Talromex.Utilities;

namespace Talromex.Forms;

/// <summary>Asks the type and a description of a document being attached to a client.</summary>
public class DocumentTypeForm : BaseForm
{
    private readonly ComboBox cboType = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
    private readonly TextBox txtDescription = new TextBox { Multiline = true, ScrollBars = ScrollBars.Vertical };

    /// <summary>
    /// Empty when no type is selected.
    /// </summary>
    public string SelectedType => cboType.SelectedItem as string ?? string.Empty;

    public string Description => txtDescription.Text.Trim();

    public DocumentTypeForm()
    {
        var btnOk = UiTheme.CreatePrimaryButton("OK", 100);
        btnOk.DialogResult = DialogResult.OK;
        var grid = UiTheme.BuildDialog(this, "Document Type", new Size(480, 240), btnOk);
        cboType.Items.AddRange(ClientStore.DocumentTypes);
        cboType.SelectedIndex = 0;
        UiTheme.AddField(grid, "Type", cboType, required: true);
        UiTheme.AddField(grid, "Description", txtDescription, height: 60f);
    }
}
