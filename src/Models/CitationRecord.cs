using System.Collections.Generic;

namespace Talromex.Models;

/// <summary>
/// One row of the citation register: a case reported in a law report under a given
/// year / volume / report abbreviation.
/// </summary>
public sealed class CitationRecord
{
    /// <summary>The row key.</summary>
    public string CitationId { get; init; } = string.Empty;

    /// <summary>The report's short name, e.g. "MH L J".</summary>
    public string Abbreviation { get; init; } = string.Empty;

    /// <summary>The report's full name, e.g. "Maharashtra Law Journal".</summary>
    public string JournalName { get; init; } = string.Empty;

    /// <summary>The report's volume number, kept as written.</summary>
    public string Volume { get; init; } = string.Empty;

    /// <summary>The page of the report this case begins at.</summary>
    public string Page { get; init; } = string.Empty;

    /// <summary>The report year.</summary>
    public string Year { get; init; } = string.Empty;

    /// <summary>The judgment id this citation belongs to.</summary>
    public string JudgementId { get; init; } = string.Empty;

    /// <summary>
    /// The citation as lawyers write it: "1956 1 MH L J", and with a page once we have one —
    /// "1956 1 MH L J 945". Blank parts are omitted.
    /// </summary>
    public string Reference
    {
        // Parts appear in the order year, volume, abbreviation, page, each trimmed, and blank
        // parts are skipped so no double spaces appear. For example Year " 1956 ", Volume "" and
        // Abbreviation "MH L J" give "1956 MH L J"; all blank gives "".
        get
        {
            var parts = new List<string>(4);
            if (!string.IsNullOrWhiteSpace(Year)) parts.Add(Year.Trim());
            if (!string.IsNullOrWhiteSpace(Volume)) parts.Add(Volume.Trim());
            if (!string.IsNullOrWhiteSpace(Abbreviation)) parts.Add(Abbreviation.Trim());
            if (!string.IsNullOrWhiteSpace(Page)) parts.Add(Page.Trim());
            return string.Join(" ", parts);
        }
    }
}
