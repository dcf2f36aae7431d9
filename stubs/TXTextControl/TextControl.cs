// A plain stand-in for the commercial TX Text Control, which no package registry serves. It holds
// only the members that SearchResultsForm calls, built on RichTextBox. Printing and writing PDF
// are beyond it and throw NotSupportedException.
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace TXTextControl
{
    public enum ViewMode { PageView }

    public enum StringStreamType { RichTextFormat, HTMLFormat }

    public enum StreamType { AdobePDF }

    [Flags]
    public enum FindOptions { NoMessageBox = 0 }

    public enum HorizontalAlignment { Left, Center }

    public enum HeaderFooterType { Header, Footer }

    public enum NumberFormat { ArabicNumbers }

    public class TextControl : RichTextBox
    {
        /// <summary>
        /// Pages here is the line count divided by this value, rounded up: 120 lines give (120 +
        /// 49) / 50 = 3 pages. TX Text Control instead counts the pages of its formatted page
        /// layout.
        /// </summary>
        private const int LinesPerPage = 50;

        public TextControl()
        {
            ReadOnly = true;
            Selection = new Selection(this);
            HeadersAndFooters = new HeaderFooterCollection();
        }

        public ViewMode ViewMode { get; set; }

        public Selection Selection { get; }

        public HeaderFooterCollection HeadersAndFooters { get; }

        /// <summary>Pages of a fixed number of lines, at least one.</summary>
        public int Pages => Math.Max(1, (Lines.Length + LinesPerPage - 1) / LinesPerPage);

        /// <summary>HTML is shown as its plain text: tags dropped, breaks kept.</summary>
        public void Load(string text, StringStreamType type)
        {
            if (type == StringStreamType.RichTextFormat)
            {
                Rtf = text;
                return;
            }

            var withBreaks = Regex.Replace(text ?? string.Empty, @"<\s*(br|/p|/div|/h\d|/tr|/li)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
            Text = WebUtility.HtmlDecode(Regex.Replace(withBreaks, "<[^>]*>", string.Empty));
        }

        public void Save(string path, StreamType type) =>
            throw new NotSupportedException("The TX Text Control stand-in cannot write PDF.");

        public void Print(PrintDocument document) =>
            throw new NotSupportedException("The TX Text Control stand-in cannot print.");

        /// <summary>Case-sensitive; selects the match and returns its start, or -1.</summary>
        public int Find(string text, int start, FindOptions options) =>
            start >= TextLength ? -1 : Find(text, start, RichTextBoxFinds.MatchCase);
    }

    /// <summary>The selection of a text part; past the end its text is empty.</summary>
    public class Selection
    {
        private readonly RichTextBox _box;

        public Selection(RichTextBox box)
        {
            _box = box;
            ParagraphFormat = new ParagraphFormat(box);
        }

        public int Start { get => _box.SelectionStart; set => _box.SelectionStart = value; }

        public int Length { get => _box.SelectionLength; set => _box.SelectionLength = value; }

        public string Text
        {
            get => Start >= _box.TextLength ? string.Empty : _box.SelectedText;
            set => _box.SelectedText = value;
        }

        public Color TextBackColor { get => _box.SelectionBackColor; set => _box.SelectionBackColor = value; }

        public string FontName
        {
            get => CurrentFont.Name;
            set => _box.SelectionFont = new Font(value, CurrentFont.Size, CurrentFont.Style);
        }

        /// <summary>In twips: 20 to a point.</summary>
        public int FontSize
        {
            get => (int)(CurrentFont.SizeInPoints * 20);
            set => _box.SelectionFont = new Font(CurrentFont.FontFamily, value / 20f, CurrentFont.Style);
        }

        public bool Bold
        {
            get => CurrentFont.Bold;
            set => _box.SelectionFont = new Font(CurrentFont, value ? CurrentFont.Style | FontStyle.Bold : CurrentFont.Style & ~FontStyle.Bold);
        }

        public ParagraphFormat ParagraphFormat { get; }

        private Font CurrentFont => _box.SelectionFont ?? _box.Font;
    }

    public class ParagraphFormat
    {
        private readonly RichTextBox _box;

        public ParagraphFormat(RichTextBox box) => _box = box;

        public HorizontalAlignment Alignment
        {
            get => _box.SelectionAlignment == System.Windows.Forms.HorizontalAlignment.Center ? HorizontalAlignment.Center : HorizontalAlignment.Left;
            set => _box.SelectionAlignment = value == HorizontalAlignment.Center
                ? System.Windows.Forms.HorizontalAlignment.Center
                : System.Windows.Forms.HorizontalAlignment.Left;
        }
    }

    /// <summary>A header or footer, kept as its own text; the stand-in does not draw it.</summary>
    public class HeaderFooter
    {
        private readonly RichTextBox _box = new RichTextBox();

        public HeaderFooter()
        {
            Selection = new Selection(_box);
            PageNumberFields = new PageNumberFieldCollection(Selection);
        }

        public Selection Selection { get; }

        public PageNumberFieldCollection PageNumberFields { get; }
    }

    public class HeaderFooterCollection
    {
        private readonly HeaderFooter?[] _items = new HeaderFooter?[2];

        public void Add(HeaderFooterType type) => _items[(int)type] ??= new HeaderFooter();

        public void Remove(HeaderFooterType type) => _items[(int)type] = null;

        public HeaderFooter? GetItem(HeaderFooterType type) => _items[(int)type];
    }

    public class PageNumberField
    {
        /// <summary>
        /// The number format argument is ignored in this stub, whereas TX Text Control uses it to
        /// format the page number.
        /// </summary>
        public PageNumberField(int startNumber, NumberFormat format)
        {
            StartNumber = startNumber;
        }

        public int StartNumber { get; }
    }

    /// <summary>Adding a field writes its number at the selection.</summary>
    public class PageNumberFieldCollection
    {
        private readonly Selection _selection;

        public PageNumberFieldCollection(Selection selection) => _selection = selection;

        /// <summary>
        /// Here the start number is typed as fixed text at the selection. TX Text Control instead
        /// inserts a field that shows the number of each page it appears on.
        /// </summary>
        public void Add(PageNumberField field) => _selection.Text = field.StartNumber.ToString();
    }
}
