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
}
