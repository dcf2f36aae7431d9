/*
 * Shows a fixed help text in a read-only, scrolling box, with a header above and a Close button
 * below. The constructor builds everything, and the text never changes after that.
 */
using System.Drawing;
using System.Windows.Forms;
using Talromex.Utilities;

namespace Talromex.Forms
{
    /// <summary>Short help on the program's screens and on registering.</summary>
    public class HelpForm : BaseForm
    {
        /// <summary>
        /// Lines break with \r\n because a multiline Windows TextBox starts a new line only on a
        /// carriage return and line feed together. The doubled pair leaves a blank line between
        /// sections.
        /// </summary>
        private const string HelpText =
            "REGISTERING\r\n" +
            "The first start opens Registration. It shows this computer's Machine ID, which a key is issued for. " +
            "Fill in your details, then either enter the registration key your vendor issued for this Machine ID, " +
            "or press Demo Key for a two-day trial, and press Register. A trial is given once on a computer.\r\n\r\n" +
            "SEARCHING JUDGEMENTS\r\n" +
            "Free Text Search finds judgements by any words; quotes keep a phrase together and AND, OR, NOT combine words. " +
            "Advanced Search narrows by parties, court, judge, advocate, case number, citation, case type, year and headnote. " +
            "Citation Search finds a judgement by journal, year, volume and page. Act & Section Search finds judgements " +
            "that apply an Act and a section. Open a result to read it, highlight the words searched, and bookmark it.\r\n\r\n" +
            "UPDATE RECORD\r\n" +
            "Brings new judgements, citations and acts from the server into the local search indexes. " +
            "Tick what to update and press Update.\r\n\r\n" +
            "YOUR PRACTICE\r\n" +
            "My Cases and Add Case keep your cases; Case Diary and Hearings / Calendar show the hearings of each day. " +
            "Clients keeps your clients with their documents and fees; Documents lists every client's documents. " +
            "Drafts & Templates, Notices and Tasks keep your drafts, notices and to-dos, and Fees & Billing your invoices.";

        public HelpForm()
        {
            var btnClose = UiTheme.CreatePrimaryButton("Close", 110);
            // With DialogResult set, a click closes the form when it is shown by ShowDialog, so no
            // Click handler is needed.
            btnClose.DialogResult = DialogResult.OK;
            var buttons = new FlowLayoutPanel
            {
                Dock = DockStyle.Bottom, Height = 54, FlowDirection = FlowDirection.RightToLeft,
                Padding = new Padding(0, 8, 16, 8), BackColor = AppConstants.LightPanel
            };
            buttons.Controls.Add(btnClose);
            var text = new TextBox
            {
                Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical,
                BorderStyle = BorderStyle.None, BackColor = AppConstants.White, Font = new Font("Segoe UI", 10f), Text = HelpText
            };
            var body = new Panel { Dock = DockStyle.Fill, Padding = new Padding(16), BackColor = AppConstants.White };
            body.Controls.Add(text);

            // WinForms docks the last-added control first. The header and the button strip take
            // their edges before the body fills what is left, so changing this order changes which
            // control claims the space.
            Controls.Add(body);
            Controls.Add(buttons);
            Controls.Add(UiTheme.CreateHeaderPanel("TALROMEX Help", 56));
            UiTheme.ApplyFormStyle(this);
            Text = "Help  -  TALROMEX";
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            // ClientSize sizes the inner area, so the title bar and borders add to the outer size.
            ClientSize = new Size(640, 520);
            // Enter and Esc both trigger Close. Focus starts on Close rather than on the text box.
            AcceptButton = btnClose;
            CancelButton = btnClose;
            ActiveControl = btnClose;
        }
    }
}
