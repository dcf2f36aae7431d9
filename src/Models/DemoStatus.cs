using System;

namespace Talromex.Models;

/// <summary>
/// Snapshot of a registration's validity. Nothing here is stored.
/// </summary>
public sealed class DemoStatus
{
    public bool HasRegistration { get; init; }
    public LicenseType Type { get; init; } = LicenseType.None;
    public DateTime StartDate { get; init; }

    /// <summary>End of the trial period.</summary>
    public DateTime ExpiryDate { get; init; }

    /// <summary>Whole days left in the trial.</summary>
    public int DaysRemaining { get; init; }
    /// <summary>
    /// Both flags are set by whoever builds the snapshot; they are not derived from the dates here.
    /// </summary>
    public bool IsExpired { get; init; }
    public bool IsClockTampered { get; init; }

    public bool IsDemo => Type == LicenseType.Demo;

    /// <summary>
    /// Each call returns a new instance with Type None, default dates, and every flag false.
    /// </summary>
    public static DemoStatus None => new() { HasRegistration = false };
}
