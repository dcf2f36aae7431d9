/*
 * Turns search input into highlight terms and marks those terms in HTML, a RichTextBox or a
 * painted grid cell. ExtractTerms and Combine build term lists that are deduplicated ignoring
 * case, ordered longest first and capped at 24. BuildMarks uses NextOccurrence to flag each
 * character that any term's hit covers. WrapRanges and DrawHighlightedRuns turn those flags into
 * runs, while HighlightRichTextBox walks the hits itself.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Talromex.Models;

namespace Talromex.Utilities;

internal static partial class SearchHighlighter
{
    public static readonly Color Yellow = Color.FromArgb(255, 255, 0);

    /// <summary>
    /// Matches a phrase between straight or curly double quotes, in any mix; group 1 is the text
    /// inside.
    /// </summary>
    private static readonly Regex Quoted = new("[\"“”]([^\"“”]+)[\"“”]", RegexOptions.Compiled);
    private static readonly HashSet<string> Operators = new(StringComparer.OrdinalIgnoreCase)
    {
        "AND", "OR", "NOT", "TO",
    };

    /// <summary>
    /// Example: "Land  Act" AND tenancy (1961) keeps the phrase "Land Act", drops AND, and splits
    /// out tenancy and 1961, if neither is a stop word. By length the result is Land Act, tenancy,
    /// 1961.
    /// </summary>
    public static IReadOnlyList<string> ExtractTerms(string? query)
    {
        if (string.IsNullOrWhiteSpace(query)) return Array.Empty<string>();

        var terms = new List<string>();
        // Whitespace inside the phrase collapses to single spaces, and the phrase is replaced by a
        // space so the split below never breaks it into words.
        var cleaned = Quoted.Replace(query, match =>
        { AddTerm(terms, string.Join(" ", match.Groups[1].Value.Split((char[])null!, StringSplitOptions.RemoveEmptyEntries))); return " "; });

        foreach (var part in cleaned.Split([' ', '\t', '\r', '\n', ',', ';', ':', '+', '*', '(', ')', '/', '\\'], StringSplitOptions.RemoveEmptyEntries))
        {
            if (Operators.Contains(part) || SearchStopWords.Contains(part)) continue;
            AddTerm(terms, part.Trim('"', '\'', '.', '?', '!'));
        }

        // OrderByDescending is stable, so terms of equal length keep their order of first
        // appearance.
        return terms.Distinct(StringComparer.OrdinalIgnoreCase).OrderByDescending(t => t.Length).Take(24).ToList();
    }

    /// <summary>
    /// Nonblank criteria are joined by spaces and parsed as one query, so each criterion's words
    /// become separate terms unless they are quoted.
    /// </summary>
    public static IReadOnlyList<string> ExtractTerms(AdvancedSearchCriteria? criteria)
    {
        if (criteria is null) return Array.Empty<string>();

        var parts = new[]
        {
            criteria.AnyText, criteria.Applicant, criteria.Respondent, criteria.Court,
            criteria.Judge, criteria.Advocate, criteria.CaseNumber, criteria.Citation,
            criteria.CaseType, criteria.Year, criteria.HeadNote,
        }.Where(s => !string.IsNullOrWhiteSpace(s));

        return ExtractTerms(string.Join(" ", parts!));
    }

    /// <summary>
    /// Unlike ExtractTerms, each value stays whole, so a multi-word value is one phrase term;
    /// AddTerm's stop-word check applies only to single words.
    /// </summary>
    public static IReadOnlyList<string> Combine(params string?[] values)
    {
        var list = new List<string>();
        foreach (var value in values)
        {
            if (string.IsNullOrWhiteSpace(value)) continue;
            AddTerm(list, value.Trim());
        }

        return list.Distinct(StringComparer.OrdinalIgnoreCase).OrderByDescending(t => t.Length).Take(24).ToList();
    }

    /// <summary>
    /// The terms are matched in the plain text and WrapRanges encodes the text around the tags, so
    /// a term such as "39" never lands inside an encoded character such as "&amp;#39;".
    /// </summary>
    public static string WrapHtml(string? plainText, IReadOnlyList<string> terms)
    {
        var text = plainText ?? string.Empty;
        // With no terms the text is still HTML-encoded, the same encoding WrapRanges applies.
        if (terms.Count == 0) return WebUtility.HtmlEncode(text);

        return WrapRanges(text, terms.Where(t => t.Length > 0).ToList(), "<span style=\"background-color:#ffff00;\">", "</span>");
    }

    public static void HighlightRichTextBox(RichTextBox box, IReadOnlyList<string> terms)
    {
        if (box is null || string.IsNullOrEmpty(box.Text)) return;

        // Resets every character to the box's own background, removing highlights from an earlier
        // call.
        box.SelectAll();
        box.SelectionBackColor = box.BackColor;
        box.Select(0, 0);

        if (terms.Count == 0) return;

        var first = -1;
        foreach (var term in terms)
        {
            if (term.Length == 0) continue;
            var from = 0;
            var guard = 0;
            while (guard++ < 2000)
            {
                var hit = NextOccurrence(box.Text, term, from);
                if (hit is null) break;

                box.Select(hit.Value.Start, hit.Value.Length);
                box.SelectionBackColor = Yellow;
                // Terms run longest first, so the caret goes to the first hit of the earliest
                // listed term that has one, which need not be the earliest hit in the text.
                if (first < 0) first = hit.Value.Start;
                from = hit.Value.Start + Math.Max(1, hit.Value.Length);
            }
        }

        if (first >= 0)
        {
            box.Select(first, 0);
            box.ScrollToCaret();
        }
        else
        {
            box.Select(0, 0);
        }
    }

    private static bool IsWordChar(char c) => char.IsLetterOrDigit(c) || c == '\'';

    public static void PaintGridCell(DataGridViewCellPaintingEventArgs e, IReadOnlyList<string> terms)
    {
        // Returns without setting Handled, which leaves the grid's default painting, for header
        // rows, null values or an empty term list.
        if (e.Handled || e.RowIndex < 0 || e.Value is null || terms.Count == 0) return;

        var text = Convert.ToString(e.Value) ?? string.Empty;
        if (text.Length == 0 || !HasMatch(text, terms)) return;

        // Handled stops the grid from painting the cell itself. The background with selection, the
        // text runs and then the border are drawn here, in that order.
        e.Handled = true;
        e.PaintBackground(e.CellBounds, true);

        var textRect = new Rectangle(e.CellBounds.X + e.CellStyle.Padding.Left, e.CellBounds.Y + e.CellStyle.Padding.Top,
            Math.Max(1, e.CellBounds.Width - e.CellStyle.Padding.Horizontal), Math.Max(1, e.CellBounds.Height - e.CellStyle.Padding.Vertical));
        var font = e.CellStyle.Font ?? SystemFonts.DefaultFont;
        var foreColor = (e.State & DataGridViewElementStates.Selected) != 0 ? e.CellStyle.SelectionForeColor : e.CellStyle.ForeColor;

        DrawHighlightedRuns(e.Graphics, text, terms, font, textRect, foreColor);
        e.Paint(e.ClipBounds, DataGridViewPaintParts.Border);
    }

    /// <summary>
    /// Draws consecutive characters with the same mark as one segment, measured with the flags it
    /// is drawn with, left to right on one line. Drawing stops once x reaches the right edge, and
    /// the last segment is clipped to the width left. Marked segments get a yellow box and black
    /// text.
    /// </summary>
    private static void DrawHighlightedRuns(Graphics g, string text, IReadOnlyList<string> terms, Font font, Rectangle bounds, Color normalColor)
    {
        var marks = BuildMarks(text, terms);
        var x = bounds.X;
        var i = 0;
        while (i < text.Length && x < bounds.Right)
        {
            var marked = marks[i];
            var end = i + 1;
            while (end < text.Length && marks[end] == marked) end++;

            var segment = text.Substring(i, end - i);
            var size = TextRenderer.MeasureText(g, segment, font, new Size(int.MaxValue, bounds.Height),
                TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.PreserveGraphicsClipping | TextFormatFlags.NoPadding);
            var rect = new Rectangle(x, bounds.Y, Math.Min(size.Width, bounds.Right - x), bounds.Height);

            if (marked)
            {
                using var brush = new SolidBrush(Yellow);
                g.FillRectangle(brush, rect);
                TextRenderer.DrawText(g, segment, font, rect, Color.Black,
                    TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.PreserveGraphicsClipping | TextFormatFlags.NoPadding);
            }
            else
            {
                TextRenderer.DrawText(g, segment, font, rect, normalColor,
                    TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.PreserveGraphicsClipping | TextFormatFlags.NoPadding);
            }

            x += size.Width;
            i = end;
        }
    }

    /// <summary>
    /// Each maximal run of marked characters gets one open/close pair, so overlapping or adjacent
    /// hits form a single span. Each run of the plain text is HTML-encoded as it is written.
    /// </summary>
    private static string WrapRanges(string text, IReadOnlyList<string> terms, string open, string close)
    {
        var marks = BuildMarks(text, terms);
        var sb = new StringBuilder(text.Length + 64);
        var inside = false;
        var run = 0;
        for (var i = 0; i < text.Length; i++)
        {
            if (marks[i] && !inside)
            {
                sb.Append(WebUtility.HtmlEncode(text.Substring(run, i - run))).Append(open);
                inside = true;
                run = i;
            }
            else if (!marks[i] && inside)
            {
                sb.Append(WebUtility.HtmlEncode(text.Substring(run, i - run))).Append(close);
                inside = false;
                run = i;
            }
        }

        sb.Append(WebUtility.HtmlEncode(text.Substring(run)));
        if (inside) sb.Append(close);
        return sb.ToString();
    }

    /// <summary>
    /// A character is marked when any hit of any term covers it, so overlapping hits merge. Each
    /// term is searched again from just after its previous hit, for at most 2000 hits.
    /// </summary>
    private static bool[] BuildMarks(string text, IReadOnlyList<string> terms)
    {
        var marks = new bool[text.Length];

        foreach (var term in terms)
        {
            if (string.IsNullOrEmpty(term)) continue;
            var from = 0;
            var guard = 0;
            while (guard++ < 2000)
            {
                var hit = NextOccurrence(text, term, from);
                if (hit is null) break;

                for (var k = 0; k < hit.Value.Length && hit.Value.Start + k < marks.Length; k++)
                    marks[hit.Value.Start + k] = true;

                from = hit.Value.Start + Math.Max(1, hit.Value.Length);
            }
        }

        return marks;
    }

    /// <summary>
    /// A single word is found with a case-insensitive ordinal IndexOf and keeps its own length. A
    /// phrase becomes a regex of its escaped words joined by \s+, so "Land Act" also matches
    /// "land\n  act". The returned length is the matched length, and the index is shifted by start
    /// because only the text from start is searched.
    /// </summary>
    private static (int Start, int Length)? NextOccurrence(string text, string term, int start)
    {
        if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(term) || start >= text.Length) return null;

        if (term.IndexOf(' ') < 0)
        {
            var i = text.IndexOf(term, start, StringComparison.OrdinalIgnoreCase);
            return i < 0 ? null : (i, term.Length);
        }

        var parts = term.Split((char[])null!, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0) return null;

        var pattern = string.Join(@"\s+", parts.Select(Regex.Escape));
        var match = Regex.Match(text.Substring(start), pattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        return match.Success ? (start + match.Index, match.Length) : null;
    }

    /// <summary>
    /// Drops blank values, single-word stop words and single characters other than digits, so "a"
    /// is dropped but "5" is kept.
    /// </summary>
    private static void AddTerm(List<string> terms, string? value)
    {
        if (string.IsNullOrWhiteSpace(value)) return;
        var trimmed = value!.Trim();
        if (trimmed.IndexOf(' ') < 0 && SearchStopWords.Contains(trimmed)) return;
        if (trimmed.Length == 1 && !char.IsDigit(trimmed[0])) return;
        if (trimmed.Length == 0) return;
        terms.Add(trimmed);
    }
}
