/*
 * Holds one client's contact, address and tax details as plain properties. Text starts empty
 * rather than null, and CreatedDate keeps when the client was added.
 */
using System;

namespace Talromex.Models;

/// <summary>A client of the practice (tbl_clients).</summary>
public sealed class ClientItem
{
    public int ClientId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Mobile { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string Address { get; set; } = string.Empty;
    public string City { get; set; } = string.Empty;
    public string State { get; set; } = string.Empty;
    public string PinCode { get; set; } = string.Empty;
    public string Pan { get; set; } = string.Empty;
    public string Gstin { get; set; } = string.Empty;
    public string Notes { get; set; } = string.Empty;
    public DateTime CreatedDate { get; set; }
}
