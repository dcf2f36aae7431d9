/*
 * Builds a modal edit dialog from a list of RecordField descriptions: each field becomes a label
 * and a text box in a two-column scrolling grid, and caller values are shown in the boxes. When
 * actions are shown, Save first checks that at least one of the Judgement, Citation or Acts boxes
 * is ticked, then checks required fields in order, and only then replaces Values with the trimmed
 * text of every field and closes with DialogResult.OK. Callers read Values and the Update flags
 * after the dialog returns OK. Without actions there are no buttons or check boxes, so Values
 * stays empty and all three flags read false.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Talromex.Utilities;

namespace Talromex.Forms
{
    /// <summary>Dynamic, scrollable edit form.</summary>
    public sealed class UpdateRecordForm : BaseForm
    {
        /// <summary>
        /// A list snapshot of the caller's fields; its order fixes the row order and the order of
        /// validation.
        /// </summary>
        private readonly IReadOnlyList<RecordField> _fields;
        private readonly bool _showActions;
        private readonly string _actionText;
        /// <summary>
        /// Keyed by RecordField.Key; with duplicate keys the later text box replaces the earlier
        /// one here, so both fields read the later box on Save.
        /// </summary>
        private readonly Dictionary<string, TextBox> _editors = new(StringComparer.Ordinal);
        private Button btnSave;
        private Button btnCancel;
        /// <summary>
        /// These stay null unless actions are shown, which is why the flags below fall back to
        /// false.
        /// </summary>
        private CheckBox chkJudgement = null;
        private CheckBox chkCitation = null;
        private CheckBox chkActs = null;

        /// <summary>
        /// Empty until a Save succeeds, then replaced by a new dictionary as a whole; Cancel leaves
        /// it unchanged.
        /// </summary>
        public IReadOnlyDictionary<string, string> Values { get; private set; } =
            new Dictionary<string, string>(StringComparer.Ordinal);

        public bool UpdateJudgement => chkJudgement?.Checked ?? false;
        public bool UpdateCitation => chkCitation?.Checked ?? false;
        public bool UpdateActs => chkActs?.Checked ?? false;

        public UpdateRecordForm(
            string title,
            IEnumerable<RecordField> fields,
            bool showActions = true,
            string actionText = "Save Changes")
        {
            // A null list throws ArgumentNullException and an empty one throws ArgumentException,
            // so the grid always has at least one row.
            _fields = fields?.ToList() ?? throw new ArgumentNullException(nameof(fields));
            if (_fields.Count == 0)
            {
                throw new ArgumentException("At least one field is required.", nameof(fields));
            }

            _showActions = showActions;
            _actionText = string.IsNullOrWhiteSpace(actionText) ? "Save Changes" : actionText;
            BuildUi(string.IsNullOrWhiteSpace(title) ? "Update Record" : title);
        }

        private void BuildUi(string title)
        {
            Text = title + "  -  TALROMEX";
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            BackColor = AppConstants.ContentBg;

            // Multiline fields get 76 pixels and others 34. For three single-line fields and one
            // multiline field: 3×34+76 = 178, plus 28 gives 206, plus 128 for actions gives a
            // height of 334.
            var rowHeights = _fields.Select(f => f.Multiline ? 76F : 34F).ToArray();
            var rowTotal = (int)rowHeights.Sum() + 28;
            // 128 leaves room for the 44-pixel check box row and the 52-pixel button row; 16 is
            // bottom padding only.
            var actionsTotal = _showActions ? 128 : 16;
            // The height is capped at 720; beyond that the grid's AutoScroll lets the rows scroll.
            ClientSize = new Size(560, Math.Min(720, rowTotal + actionsTotal));

            var panel = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 2,
                RowCount = _fields.Count,
                Padding = new Padding(16, 14, 16, 8),
                BackColor = AppConstants.ContentBg,
                AutoScroll = true
            };
            // The label column is a fixed 140 pixels, and the editor column takes the remaining
            // width.
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 140));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));

            for (var i = 0; i < _fields.Count; i++)
            {
                var field = _fields[i];
                panel.RowStyles.Add(new RowStyle(SizeType.Absolute, rowHeights[i]));
                // Required fields are shown bold with a trailing asterisk.
                panel.Controls.Add(new Label
                {
                    Text = field.Required ? field.Label + " *" : field.Label,
                    Dock = DockStyle.Fill,
                    TextAlign = ContentAlignment.MiddleLeft,
                    Font = new Font("Segoe UI", 9F, field.Required ? FontStyle.Bold : FontStyle.Regular),
                    ForeColor = AppConstants.TextDark
                }, 0, i);

                // A null Value shows as an empty box; read-only boxes get a grey background but
                // are still collected on Save.
                var editor = new TextBox
                {
                    Dock = DockStyle.Fill,
                    Font = new Font("Segoe UI", 9.5F),
                    Text = field.Value ?? string.Empty,
                    Multiline = field.Multiline,
                    ReadOnly = field.ReadOnly,
                    ScrollBars = field.Multiline ? ScrollBars.Vertical : ScrollBars.None,
                    BackColor = field.ReadOnly ? Color.FromArgb(235, 238, 242) : AppConstants.White
                };
                _editors[field.Key] = editor;
                panel.Controls.Add(editor, 1, i);
            }

            // Added before the bottom rows, so by the docking rule noted below it docks last and
            // fills only the space they leave.
            Controls.Add(panel);

            if (_showActions)
            {
                // Save + Cancel buttons (right-aligned, bottom)
                var actionRow = new FlowLayoutPanel
                {
                    Dock = DockStyle.Bottom,
                    Height = 52,
                    FlowDirection = FlowDirection.RightToLeft,
                    Padding = new Padding(0, 8, 16, 8),
                    BackColor = AppConstants.ContentBg
                };

                btnSave = UiTheme.CreatePrimaryButton(_actionText, 130);
                btnCancel = UiTheme.CreateSecondaryButton("Cancel", 100);
                btnSave.Click += BtnSave_Click;
                // Cancel only sets DialogResult; Values and the check box states are left as they
                // are.
                btnCancel.Click += (_, _) => DialogResult = DialogResult.Cancel;
                actionRow.Controls.Add(btnCancel);
                actionRow.Controls.Add(btnSave);

                // "Update:" label + checkboxes (above the buttons)
                var chkRow = new FlowLayoutPanel
                {
                    Dock = DockStyle.Bottom,
                    Height = 44,
                    FlowDirection = FlowDirection.LeftToRight,
                    Padding = new Padding(16, 8, 16, 0),
                    BackColor = AppConstants.ContentBg,
                    WrapContents = false
                };

                chkRow.Controls.Add(new Label
                {
                    Text = "Update:",
                    AutoSize = true,
                    Padding = new Padding(0, 4, 12, 0),
                    Font = new Font("Segoe UI", 9F, FontStyle.Bold),
                    ForeColor = AppConstants.TextDark
                });

                // All three start ticked, so Save passes the first check unless the user clears
                // all of them.
                chkJudgement = MakeIndexCheck("Judgement", true);
                chkCitation = MakeIndexCheck("Citation", true);
                chkActs = MakeIndexCheck("Acts", true);

                chkRow.Controls.Add(chkJudgement);
                chkRow.Controls.Add(chkCitation);
                chkRow.Controls.Add(chkActs);

                // Bottom-docked controls added later dock first, so the check boxes are added
                // first to sit above the buttons.
                Controls.Add(chkRow);
                Controls.Add(actionRow);

                // Enter runs the Save handler and Escape acts as Cancel.
                AcceptButton = btnSave;
                CancelButton = btnCancel;
            }
        }

        private static CheckBox MakeIndexCheck(string text, bool isChecked) => new CheckBox
        {
            Text = text,
            AutoSize = true,
            Checked = isChecked,
            Font = new Font("Segoe UI", 9.5F),
            ForeColor = AppConstants.TextDark,
            Margin = new Padding(0, 2, 18, 0),
            Cursor = Cursors.Hand
        };

        private void BtnSave_Click(object sender, EventArgs e)
        {
            // If all three are cleared, the dialog stays open with a warning and no field is
            // checked.
            if (_showActions && !UpdateJudgement && !UpdateCitation && !UpdateActs)
            {
                MessageBox.Show(
                    "Select Judgement, Citation or Acts to update.",
                    Text,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return;
            }

            // Text is trimmed before the required test, so whitespace alone counts as empty. The
            // first empty required field stops the loop, gets focus, and leaves Values as it was.
            var values = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (var field in _fields)
            {
                var value = _editors[field.Key].Text.Trim();
                if (field.Required && string.IsNullOrWhiteSpace(value))
                {
                    MessageBox.Show(
                        field.Label + " is required.",
                        Text,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                    _editors[field.Key].Focus();
                    return;
                }

                values[field.Key] = value;
            }

            // Values is assigned only after every field has passed, so callers never see a partly
            // filled result.
            Values = values;
            DialogResult = DialogResult.OK;
        }
    }

    /// <summary>
    /// An immutable description of one edit row: a key and label, both required, plus an optional
    /// starting value and the required, multiline and read-only switches the dialog reads.
    /// </summary>
    public sealed class RecordField
    {
        public RecordField(string key, string label, string value = null, bool required = false, bool multiline = false, bool readOnly = false)
        {
            Key = key ?? throw new ArgumentNullException(nameof(key));
            Label = label ?? throw new ArgumentNullException(nameof(label));
            Value = value;
            Required = required;
            Multiline = multiline;
            ReadOnly = readOnly;
        }

        public string Key { get; }
        public string Label { get; }
        public string Value { get; }
        public bool Required { get; }
        public bool Multiline { get; }
        public bool ReadOnly { get; }
    }
}
