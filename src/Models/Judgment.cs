/*
 * Holds one judgment record; CourtType and CaseTitle default to empty strings, while the number,
 * date, judges, summary and citation may be null.
 */
using System;

namespace Talromex.Models;

public class Judgment
{
    public int JudgmentId { get; set; }
    public string CourtType { get; set; } = string.Empty; // e.g. Bombay High Court, Supreme Court
    public string CaseTitle { get; set; } = string.Empty;
    public string? CaseNumber { get; set; }
    public DateTime? JudgmentDate { get; set; }
    public string? Judges { get; set; }
    public string? Summary { get; set; }
    public string? Citation { get; set; }
}
