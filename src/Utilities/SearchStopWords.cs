using System.Text.RegularExpressions;
using Lucene.Net.Analysis.Core;

namespace Talromex.Utilities;

/// <summary>
/// The English stop words that the index's StandardAnalyzer drops, so a query made only of them
/// can be told apart before it is searched.
/// </summary>
public static class SearchStopWords
{
    /// <summary>A quoted phrase, or a run of characters that are neither space nor quote.</summary>
    private static readonly Regex Token = new("[\"“”][^\"“”]*[\"“”]|[^\\s\"“”]+|[\"“”]", RegexOptions.Compiled);

    public static bool Contains(string word) =>
        !string.IsNullOrWhiteSpace(word) && StopAnalyzer.ENGLISH_STOP_WORDS_SET.Contains(word.Trim().ToLowerInvariant());

    /// <summary>
    /// Drops stop words outside quotes; quoted phrases and the AND, OR, NOT operators stay. Blank
    /// when nothing but stop words and operators was given.
    /// </summary>
    public static string StripFromQuery(string query)
    {
        if (string.IsNullOrWhiteSpace(query)) return string.Empty;

        var kept = Token.Matches(query).Cast<Match>().Select(m => m.Value).Where(t => !Contains(t) || IsOperator(t)).ToList();
        return kept.All(IsOperator) ? string.Empty : string.Join(" ", kept);
    }

    private static bool IsOperator(string token) => token is "AND" or "OR" or "NOT";
}
