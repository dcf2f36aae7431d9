using System.Collections.Generic;

namespace Talromex.Models;

/// <summary>
/// The Advanced Search form — every field the search can check. Blank fields are
/// simply ignored, so any combination of fields can be filled in.
/// </summary>
public sealed class AdvancedSearchCriteria
{
    /// <summary>One box anywhere — free text across every searchable field.</summary>
    public string AnyText { get; set; } = string.Empty;

    /// <summary>
    /// Describe labels this field "Appellant".
    /// </summary>
    public string Applicant { get; set; } = string.Empty;
    public string Respondent { get; set; } = string.Empty;

    public string Court { get; set; } = string.Empty;

    public string Judge { get; set; } = string.Empty;
    public string Advocate { get; set; } = string.Empty;

    public string CaseNumber { get; set; } = string.Empty;
    public string Citation { get; set; } = string.Empty;
    public string CaseType { get; set; } = string.Empty;
    public string Year { get; set; } = string.Empty;

    /// <summary>The headnote text.</summary>
    public string HeadNote { get; set; } = string.Empty;

    /// <summary>
    /// When several fields are filled, AND them (narrowing — the default) or OR them (broadening).
    /// </summary>
    public bool MatchAll { get; set; } = true;

    /// <summary>
    /// Whitespace-only fields count as blank. MatchAll plays no part here.
    /// </summary>
    public bool IsEmpty =>
        string.IsNullOrWhiteSpace(AnyText) &&
        string.IsNullOrWhiteSpace(Applicant) &&
        string.IsNullOrWhiteSpace(Respondent) &&
        string.IsNullOrWhiteSpace(Court) &&
        string.IsNullOrWhiteSpace(Judge) &&
        string.IsNullOrWhiteSpace(Advocate) &&
        string.IsNullOrWhiteSpace(CaseNumber) &&
        string.IsNullOrWhiteSpace(Citation) &&
        string.IsNullOrWhiteSpace(CaseType) &&
        string.IsNullOrWhiteSpace(Year) &&
        string.IsNullOrWhiteSpace(HeadNote);

    /// <summary>Short human description of what was asked, for a status line.</summary>
    public string Describe()
    {
        var parts = new List<string>();
        Add(parts, "Text", AnyText);
        Add(parts, "Appellant", Applicant);
        Add(parts, "Respondent", Respondent);
        Add(parts, "Court", Court);
        Add(parts, "Judge", Judge);
        Add(parts, "Advocate", Advocate);
        Add(parts, "Case No.", CaseNumber);
        Add(parts, "Citation", Citation);
        Add(parts, "Type", CaseType);
        Add(parts, "Year", Year);
        Add(parts, "Headnote", HeadNote);

        // Two spaces pad each side of the joiner, e.g. "Court: X  AND  Year: 1956".
        var joiner = MatchAll ? "  AND  " : "  OR  ";
        // No filled fields yields "", not a lone joiner.
        return parts.Count == 0 ? string.Empty : string.Join(joiner, parts);
    }

    private static void Add(List<string> parts, string label, string value)
    {
        // Only the displayed text is trimmed; the property itself is left unchanged.
        if (!string.IsNullOrWhiteSpace(value))
            parts.Add($"{label}: {value.Trim()}");
    }
}
