/*
 * Holds one fee charged to a client, optionally tied to a case, with the amount billed and how
 * much has been paid so far.
 */
using System;

namespace Talromex.Models;

public class ClientFeeItem
{
    public int FeeId { get; set; }
    public int ClientId { get; set; }
    public int? CaseId { get; set; }
    public string FeeType { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public decimal Amount { get; set; }
    public decimal PaidAmount { get; set; }
    public string Status { get; set; } = "Pending";
    public DateTime? DueDate { get; set; }
    public DateTime CreatedDate { get; set; }

    /// <summary>
    /// This is a plain difference with no floor, so paying 600 on a 500 fee gives -100.
    /// </summary>
    public decimal Balance => Amount - PaidAmount;
}
