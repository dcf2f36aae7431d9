using System;

namespace Talromex.Models;

/// <summary>A judgement the user opened, as kept by RecentJudgmentService.</summary>
public sealed class RecentJudgment
{
    public string JudgementId { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string Subtitle { get; set; } = string.Empty;
    public DateTime OpenedAt { get; set; }
}

/// <summary>A judgement the user saved, as kept by BookmarkService.</summary>
public sealed class BookmarkedJudgment
{
    public string JudgementId { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string Subtitle { get; set; } = string.Empty;
    public DateTime SavedAt { get; set; }
}

/// <summary>A case's long note from the judgement server (tblcase.LongNote).</summary>
public sealed class CaseLongNote
{
    public string Title { get; set; } = string.Empty;
    public string Note { get; set; } = string.Empty;
    public string JudgementId { get; set; } = string.Empty;
    public string CaseNumber { get; set; } = string.Empty;
    public DateTime? Date { get; set; }
}
