using System;

namespace Talromex.Models;

public sealed class InvoiceItem
{
    public int InvoiceId { get; set; }

    /// <summary>The number shown to the client.</summary>
    public string InvoiceNo { get; set; } = string.Empty;

    public DateTime? InvoiceDate { get; set; }
    public DateTime? DueDate { get; set; }
    public string ClientName { get; set; } = string.Empty;
    public string LinkedCase { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public decimal Amount { get; set; }
    public decimal PaidAmount { get; set; }

    public string Status { get; set; } = "Draft";

    public string Notes { get; set; } = string.Empty;
    public DateTime CreatedDate { get; set; }
    public DateTime ModifiedDate { get; set; }

    /// <summary>What is still owed — never negative.</summary>
    public decimal Balance => Math.Max(0, Amount - PaidAmount);

    public bool IsCancelled => string.Equals(Status, "Cancelled", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// A zero balance counts as paid whatever the Status, so a fully paid Draft is paid.
    /// </summary>
    public bool IsPaid => string.Equals(Status, "Paid", StringComparison.OrdinalIgnoreCase) || Balance <= 0;

    /// <summary>
    /// Only dates are compared against the local Today, so an invoice due today is not yet overdue.
    /// Paid or cancelled invoices are never overdue.
    /// </summary>
    public bool IsOverdue => DueDate is { } due && due.Date < DateTime.Today && !IsPaid && !IsCancelled;
}
