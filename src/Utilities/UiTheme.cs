/*
 * Builds the application's WinForms controls in shared fonts and AppConstants colours: form
 * defaults, headers, buttons, text boxes, labels, edit dialogs, search boxes, list grids and
 * status bars. Each factory returns a new control for the caller to place. BuildDialog instead
 * fills the form it is given and hands back the field grid, which AddField fills row by row.
 */
using System.Drawing;
using System.Windows.Forms;
using Talromex.Utilities;

namespace Talromex.Utilities;

public static class UiTheme
{
    /// <summary>
    /// The bold status text of grid cells. One shared font, so refilling a grid makes no new ones.
    /// </summary>
    public static readonly Font BoldCellFont = new Font("Segoe UI", 9f, FontStyle.Bold);

    /// <summary>
    /// BuildDialog calls this first and then overrides StartPosition to CenterParent.
    /// </summary>
    public static void ApplyFormStyle(Form form)
    {
        form.Font = new Font("Segoe UI", 9.5f);
        form.BackColor = AppConstants.LightPanel;
        form.StartPosition = FormStartPosition.CenterScreen;
    }

    /// <summary>
    /// The title label fills the panel and is centred; BuildDialog passes a height of 52 instead of
    /// the default 72.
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
    /// Gold with dark blue text. The FlatAppearance line sets BorderSize on the button's existing
    /// FlatAppearance object.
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

    /// <summary>
    /// The inverse of the primary button: dark blue with white text.
    /// </summary>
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
    /// Read-only boxes get a grey background instead of white.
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

    public static Label CreateFieldLabel(string text, bool required = false)
    {
        var label = new Label
        {
            AutoSize = true,
            ForeColor = AppConstants.DarkBlue,
            Font = new Font("Segoe UI Semibold", 9.5f, FontStyle.Bold),
            Margin = new Padding(0, 8, 0, 2),
        };
        // Required fields get a trailing asterisk, as in "Name *".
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

        // Two columns: labels in a fixed 130-pixel column and inputs in the rest.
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
        // The right-to-left flow puts the first button added, Cancel, at the right edge, with Save
        // to its left.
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

        // The fill grid is added first and the header last because WinForms docks the last-added
        // control first. The header and button bar take their edges, and the grid fills what is
        // left.
        form.Controls.Add(grid);
        form.Controls.Add(buttons);
        form.Controls.Add(CreateHeaderPanel(title, 52));
        // Enter clicks Save and Escape clicks Cancel.
        form.AcceptButton = save;
        form.CancelButton = cancel;
        return grid;
    }

    /// <summary>Adds a row of label and input to a dialog grid; the input fills its cell.</summary>
    public static void AddField(TableLayoutPanel grid, string label, Control input, bool required = false, float height = 36f)
    {
        // Each call appends a row style and places its controls in that new row, so fields appear
        // in call order.
        grid.RowStyles.Add(new RowStyle(SizeType.Absolute, height));
        var caption = CreateFieldLabel(label, required);
        // Replaces the label's margin so it sits 8 pixels down in its row with no bottom margin.
        caption.Margin = new Padding(0, 8, 0, 0);
        input.Dock = DockStyle.Fill;
        // Overrides any font the input had, so all dialog inputs share one size.
        input.Font = new Font("Segoe UI", 10f);
        grid.Controls.Add(caption, 0, grid.RowStyles.Count - 1);
        grid.Controls.Add(input, 1, grid.RowStyles.Count - 1);
    }

    /// <summary>The dark header of a screen: its title over a one-line description.</summary>
    public static Panel CreateScreenHeader(string title, string subheading)
    {
        // Both labels dock Top. The title is added last, so it docks first and sits above the
        // subheading. With UseMnemonic off, an ampersand in the title shows as typed.
        var header = new Panel { Dock = DockStyle.Top, Height = 64, BackColor = AppConstants.SidebarDark };
        header.Controls.Add(new Label
        {
            Text = subheading, Dock = DockStyle.Top, Height = 24, ForeColor = AppConstants.SidebarText,
            Font = new Font("Segoe UI", 8.5f), Padding = new Padding(20, 0, 0, 0),
        });
        header.Controls.Add(new Label
        {
            Text = title, Dock = DockStyle.Top, Height = 36, ForeColor = AppConstants.White, UseMnemonic = false,
            Font = new Font("Segoe UI", 15f, FontStyle.Bold), Padding = new Padding(18, 8, 0, 0),
        });
        return header;
    }

    /// <summary>A bordered search box with a magnifier; the text box is handed back for its events.</summary>
    public static Panel CreateSearchBox(string placeholder, int width, out TextBox textBox)
    {
        // The box sits at a fixed 12,8 in its parent. The magnifier label is added after the text
        // host, so it docks first at the left and the host fills the rest. The host's top padding
        // of 6 lowers the borderless text box inside the 34-pixel box.
        var box = new Panel { Location = new Point(12, 8), Size = new Size(width, 34), BackColor = AppConstants.White, BorderStyle = BorderStyle.FixedSingle };
        textBox = new TextBox { Dock = DockStyle.Fill, BorderStyle = BorderStyle.None, Font = new Font("Segoe UI", 11f), BackColor = AppConstants.White };
        // Shows the placeholder as a cue banner.
        textBox.SetPlaceholder(placeholder);
        var host = new Panel { Dock = DockStyle.Fill, Padding = new Padding(0, 6, 8, 0), BackColor = AppConstants.White };
        host.Controls.Add(textBox);
        box.Controls.Add(host);
        box.Controls.Add(new Label
        {
            Text = "🔍", Dock = DockStyle.Left, Width = 32, Font = new Font("Segoe UI Emoji", 10f),
            ForeColor = AppConstants.TextMuted, TextAlign = ContentAlignment.MiddleCenter, BackColor = AppConstants.White,
        });
        return box;
    }

    /// <summary>A read-only list of whole rows with fill-weighted columns, styled as the other screens' grids.</summary>
    public static DataGridView CreateListGrid((string Header, int Weight)[] columns)
    {
        // Fill columns share the width by weight, so weights 3 and 1 give about 75% and 25%. Whole
        // rows are selected one at a time, and users can neither edit cells nor sort by column.
        var grid = new DataGridView
        {
            Dock = DockStyle.Fill, BackgroundColor = AppConstants.ContentBg, BorderStyle = BorderStyle.None,
            ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false, AllowUserToResizeRows = false,
            RowHeadersVisible = false, MultiSelect = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
            ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing,
            ColumnHeadersHeight = 32, EnableHeadersVisualStyles = false, GridColor = AppConstants.CardBorder,
            Font = new Font("Segoe UI", 9f),
        };
        // These header colours take effect only because EnableHeadersVisualStyles is off.
        grid.ColumnHeadersDefaultCellStyle.BackColor = AppConstants.SidebarDark;
        grid.ColumnHeadersDefaultCellStyle.ForeColor = AppConstants.White;
        grid.ColumnHeadersDefaultCellStyle.Font = new Font("Segoe UI", 9f, FontStyle.Bold);
        grid.DefaultCellStyle.BackColor = AppConstants.White;
        grid.DefaultCellStyle.SelectionBackColor = AppConstants.SidebarSelected;
        grid.DefaultCellStyle.SelectionForeColor = AppConstants.White;
        grid.DefaultCellStyle.Padding = new Padding(6, 2, 4, 2);
        grid.AlternatingRowsDefaultCellStyle.BackColor = Color.FromArgb(247, 249, 252);
        grid.RowTemplate.Height = 30;
        foreach (var (header, weight) in columns)
        {
            grid.Columns.Add(new DataGridViewTextBoxColumn
            {
                HeaderText = header, AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill, FillWeight = weight,
                SortMode = DataGridViewColumnSortMode.NotSortable,
            });
        }
        return grid;
    }

    /// <summary>The dark status bar at the foot of a screen, with its label handed back.</summary>
    public static Panel CreateStatusBar(out Label label)
    {
        // The label starts as "Ready."; callers update it through the out parameter.
        var bar = new Panel { Dock = DockStyle.Bottom, Height = 26, BackColor = AppConstants.SidebarDark };
        label = new Label
        {
            Dock = DockStyle.Fill, Text = "Ready.", ForeColor = AppConstants.SidebarText, Font = new Font("Segoe UI", 8.5f),
            TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(12, 0, 0, 0),
        };
        bar.Controls.Add(label);
        return bar;
    }
}
