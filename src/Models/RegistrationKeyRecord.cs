/*
 * Holds one registration-key row as plain properties. CreatedAt and ExpiryDate are nullable, so a
 * missing value stays null instead of becoming a default date.
 */
using System;

namespace Talromex.Models;

/// <summary>A row of the server's admin_registration_keys table. Read-only.</summary>
public sealed class RegistrationKeyRecord
{
    public int Id { get; set; }
    public string ClientName { get; set; } = string.Empty;
    public string AgentName { get; set; } = string.Empty;
    public string Address { get; set; } = string.Empty;
    public string Mobile { get; set; } = string.Empty;
    public string City { get; set; } = string.Empty;
    public string State { get; set; } = string.Empty;
    public string MachineId { get; set; } = string.Empty;
    public string RegistrationKey { get; set; } = string.Empty;
    public string KeyType { get; set; } = string.Empty;
    public DateTime? CreatedAt { get; set; }
    public DateTime? ExpiryDate { get; set; }
}
