namespace Talromex.Utilities;

internal static partial class SearchHighlighter
{
    /// <summary>True when any term occurs in the text, matched as the highlighting matches it.</summary>
    public static bool HasMatch(string text, IReadOnlyList<string> terms) =>
        terms.Any(term => NextOccurrence(text, term, 0) is not null);
}
