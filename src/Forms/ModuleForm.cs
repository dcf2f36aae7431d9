/*
 * Builds one module's window from its descriptor. The designer lays out the header, intro card,
 * feature area and status bar from the descriptor's texts, and on Load the feature area gets one
 * card per feature. Cards take accent colours from a fixed palette in turn, and the status line is
 * rewritten with the feature count.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Talromex.Utilities;
using Talromex.Models;

namespace Talromex.Forms
{
    /// <summary>
    /// The window shown for a single module.
    ///
    /// It is built from the module's descriptor: a subtitle, an introduction,
    /// and a card per top-level function the module offers.
    /// </summary>
    public partial class ModuleForm : BaseForm
    {
        private readonly ModuleDescriptor _descriptor;

        private static readonly Color[] AccentPalette = new[]
        {
            AppConstants.AccentBlue,   AppConstants.AccentGreen, AppConstants.AccentAmber,
            AppConstants.AccentPurple, AppConstants.AccentTeal,  AppConstants.AccentOrange
        };

        public ModuleForm(ModuleDescriptor descriptor)
        {
            _descriptor = descriptor;
            // The designer code reads _descriptor for its texts, so the field must be assigned
            // before this call.
            InitializeComponent();
        }

        private void ModuleForm_Load(object sender, EventArgs e)
        {
            BuildFeatureCards();
            lblStatus.Text = string.Format("{0} module  ·  {1} feature(s)",
                _descriptor.Title, _descriptor.Features.Count);
        }

        private void BuildFeatureCards()
        {
            featureFlow.SuspendLayout();
            // Clearing first makes a repeat call replace the cards rather than duplicate them, and
            // suspending layout lets the flow panel arrange all cards once.
            featureFlow.Controls.Clear();
            for (int i = 0; i < _descriptor.Features.Count; i++)
            {
                ModuleFeature f = _descriptor.Features[i];
                // The palette cycles by index: the seventh feature (i = 6) gets 6 % 6 = 0, so
                // AccentBlue again.
                featureFlow.Controls.Add(BuildFeatureCard(f, AccentPalette[i % AccentPalette.Length]));
            }
            featureFlow.ResumeLayout();
        }

        private static Panel BuildFeatureCard(ModuleFeature feature, Color accent)
        {
            var card = new Panel
            {
                Width = 330,
                Height = 104,
                Margin = new Padding(8),
                BackColor = AppConstants.White
            };
            card.Paint += (_, e) =>
            {
                using var pen = new Pen(AppConstants.CardBorder);
                // Width - 1 and Height - 1 keep the right and bottom border lines inside the card.
                e.Graphics.DrawRectangle(pen, 0, 0, card.Width - 1, card.Height - 1);
            };

            var accentBar = new Panel
            {
                Dock = DockStyle.Left,
                Width = 5,
                BackColor = accent
            };

            var lblTitle = new Label
            {
                Text = feature.Glyph + "  " + feature.Title,
                Dock = DockStyle.Top,
                Height = 30,
                Font = new Font("Segoe UI Semibold", 10.5f, FontStyle.Bold),
                ForeColor = AppConstants.TextDark,
                TextAlign = ContentAlignment.MiddleLeft,
                Padding = new Padding(14, 6, 8, 0)
            };

            var lblDetail = new Label
            {
                Text = feature.Detail,
                Dock = DockStyle.Fill,
                Font = new Font("Segoe UI", 9f),
                ForeColor = AppConstants.TextMuted,
                Padding = new Padding(16, 0, 10, 8)
            };

            // Docked controls are laid out in reverse of the add order, so the accent bar takes
            // the left edge first, the title takes the top of what remains, and the detail fills
            // the rest.
            card.Controls.Add(lblDetail);
            card.Controls.Add(lblTitle);
            card.Controls.Add(accentBar);
            return card;
        }
    }
}
