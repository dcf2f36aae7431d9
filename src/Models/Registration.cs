using System;

namespace Talromex.Models;

/// <summary>
/// The advocate's registration on this machine, kept encrypted by RegistrationRepository.
/// </summary>
public sealed class Registration
{
    public int RegistrationId { get; set; }
    public string AdvocateName { get; set; } = string.Empty;
    public string MobileNo { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string BarCouncilNo { get; set; } = string.Empty;
    public string Address { get; set; } = string.Empty;
    public string City { get; set; } = string.Empty;
    public string State { get; set; } = string.Empty;
    public string PinCode { get; set; } = string.Empty;
    public string MachineId { get; set; } = string.Empty;

    /// <summary>The registration key, encrypted for storage.</summary>
    public string LicenseKey { get; set; } = string.Empty;

    /// <summary>First-run date (UTC), from which the licence window counts.</summary>
    public DateTime RegistrationDate { get; set; }

    /// <summary>The latest trusted UTC time this registration has seen.</summary>
    public DateTime LastSeenUtc { get; set; }
    public bool IsActive { get; set; }
}
