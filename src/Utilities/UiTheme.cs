using System.Drawing;
using System.Windows.Forms;
using Talromex.Utilities;

namespace Talromex.Utilities;

/// <summary>
/// Shared fonts, sizes and colours for forms; the colours come from AppConstants.
/// </summary>
public static class UiTheme
{
    /// <summary>
    /// Controls without a font of their own inherit this 9.5pt Segoe UI.
    /// </summary>
    public static void ApplyFormStyle(Form form)
    {
        form.Font = new Font("Segoe UI", 9.5f);
        form.BackColor = AppConstants.LightPanel;
        form.StartPosition = FormStartPosition.CenterScreen;
    }

    /// <summary>
    /// The header docks to the top and its title label fills it, centred.
    /// </summary>
    public static Panel CreateHeaderPanel(string title, int height = 72)
    {
        var header = new Panel
        {
            Dock = DockStyle.Top,
            Height = height,
            BackColor = AppConstants.DarkBlue,
        };

        var label = new Label
        {
            Text = title,
            ForeColor = AppConstants.White,
            Font = new Font("Segoe UI Semibold", 16f, FontStyle.Bold),
            AutoSize = false,
            Dock = DockStyle.Fill,
            TextAlign = ContentAlignment.MiddleCenter,
        };

        header.Controls.Add(label);
        return header;
    }

    /// <summary>
    /// Gold on dark blue, flat and borderless, 38px high; CreateSecondaryButton uses the inverse
    /// colours.
    /// </summary>
    public static Button CreatePrimaryButton(string text, int width = 140)
    {
        return new Button
        {
            Text = text,
            Width = width,
            Height = 38,
            FlatStyle = FlatStyle.Flat,
            BackColor = AppConstants.Gold,
            ForeColor = AppConstants.DarkBlue,
            Font = new Font("Segoe UI Semibold", 10f, FontStyle.Bold),
            Cursor = Cursors.Hand,
            FlatAppearance = { BorderSize = 0 },
        };
    }

    public static Button CreateSecondaryButton(string text, int width = 140)
    {
        return new Button
        {
            Text = text,
            Width = width,
            Height = 38,
            FlatStyle = FlatStyle.Flat,
            BackColor = AppConstants.DarkBlue,
            ForeColor = AppConstants.White,
            Font = new Font("Segoe UI", 10f),
            Cursor = Cursors.Hand,
            FlatAppearance = { BorderSize = 0 },
        };
    }

    /// <summary>
    /// Read-only boxes get a grey background to set them apart from editable white ones.
    /// </summary>
    public static TextBox CreateStyledTextBox(bool readOnly = false)
    {
        return new TextBox
        {
            BorderStyle = BorderStyle.FixedSingle,
            Font = new Font("Segoe UI", 10f),
            ReadOnly = readOnly,
            BackColor = readOnly ? Color.FromArgb(235, 238, 242) : AppConstants.White,
        };
    }

    /// <summary>
    /// Required fields are marked by an appended " *".
    /// </summary>
    public static Label CreateFieldLabel(string text, bool required = false)
    {
        var label = new Label
        {
            AutoSize = true,
            ForeColor = AppConstants.DarkBlue,
            Font = new Font("Segoe UI Semibold", 9.5f, FontStyle.Bold),
            Margin = new Padding(0, 8, 0, 2),
        };
        label.Text = required ? text + " *" : text;
        return label;
    }

    /// <summary>
    /// The small edit dialogs: a fixed dialog of the given size with a header, a grid of labelled
    /// fields that AddField fills, and Save and Cancel at the bottom right. Cancel closes with
    /// DialogResult.Cancel; Save is the caller's to wire.
    /// </summary>
    public static TableLayoutPanel BuildDialog(Form form, string title, Size clientSize, Button save)
    {
        ApplyFormStyle(form);
        form.Text = title + "  -  TALROMEX";
        form.StartPosition = FormStartPosition.CenterParent;
        form.FormBorderStyle = FormBorderStyle.FixedDialog;
        form.MaximizeBox = false;
        form.MinimizeBox = false;
        form.ClientSize = clientSize;

        var grid = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            ColumnCount = 2,
            Padding = new Padding(16, 12, 16, 8),
            BackColor = AppConstants.LightPanel,
            AutoScroll = true,
        };
        grid.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 130f));
        grid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));

        var cancel = CreateSecondaryButton("Cancel", 100);
        cancel.DialogResult = DialogResult.Cancel;
        var buttons = new FlowLayoutPanel
        {
            Dock = DockStyle.Bottom,
            Height = 54,
            FlowDirection = FlowDirection.RightToLeft,
            Padding = new Padding(0, 8, 16, 8),
            BackColor = AppConstants.LightPanel,
        };
        buttons.Controls.Add(cancel);
        buttons.Controls.Add(save);

        form.Controls.Add(grid);
        form.Controls.Add(buttons);
        form.Controls.Add(CreateHeaderPanel(title, 52));
        form.AcceptButton = save;
        form.CancelButton = cancel;
        return grid;
    }

    /// <summary>Adds a row of label and input to a dialog grid; the input fills its cell.</summary>
    public static void AddField(TableLayoutPanel grid, string label, Control input, bool required = false, float height = 36f)
    {
        grid.RowStyles.Add(new RowStyle(SizeType.Absolute, height));
        var caption = CreateFieldLabel(label, required);
        caption.Margin = new Padding(0, 8, 0, 0);
        input.Dock = DockStyle.Fill;
        input.Font = new Font("Segoe UI", 10f);
        grid.Controls.Add(caption, 0, grid.RowStyles.Count - 1);
        grid.Controls.Add(input, 1, grid.RowStyles.Count - 1);
    }
}
