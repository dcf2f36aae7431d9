/*
 * Holds one case's fields as plain properties, with no behaviour of its own. ClientId and the
 * three dates are nullable, so a case can have no linked client, filing date, registration date or
 * next hearing. The client's name, mobile and email are also kept as text on the case itself, next
 * to ClientId.
 */
using System;

namespace Talromex.Models;

/// <summary>
/// One of the advocate's own cases (tbl_cases). Text defaults to empty because the columns are
/// NOT NULL.
/// </summary>
public sealed class CaseItem
{
    public int CaseId { get; set; }
    public int? ClientId { get; set; }
    public string CnrNumber { get; set; } = string.Empty;
    public string CaseNumber { get; set; } = string.Empty;
    public string CaseType { get; set; } = string.Empty;
    public string FilingNumber { get; set; } = string.Empty;
    public DateTime? FilingDate { get; set; }
    public DateTime? RegistrationDate { get; set; }
    public string Court { get; set; } = string.Empty;
    public string Bench { get; set; } = string.Empty;
    public string Judge { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string Petitioner { get; set; } = string.Empty;
    public string Respondent { get; set; } = string.Empty;
    public string AppearingFor { get; set; } = string.Empty;
    public string OpposingCounsel { get; set; } = string.Empty;
    public string ActsAndSections { get; set; } = string.Empty;
    public string Subject { get; set; } = string.Empty;
    public string Stage { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public string Priority { get; set; } = string.Empty;
    public DateTime? NextHearing { get; set; }
    public string ClientName { get; set; } = string.Empty;
    public string ClientMobile { get; set; } = string.Empty;
    public string ClientEmail { get; set; } = string.Empty;
    public string Remarks { get; set; } = string.Empty;
}
