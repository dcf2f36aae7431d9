using System.IO;

namespace Talromex.Services;

/// <summary>
/// User-hive persistence + roll-back detection for <see cref="IClockGuard"/>.
/// All errors are swallowed — a broken writeable path
/// degrades to "no rollback detected" rather than
/// bricking the app.
/// </summary>
public sealed class ClockGuard : IClockGuard
{
    /// <summary>
    /// Grace window for benign clock drift. An NTP correction, manual time
    /// sync or DST shift never exceeds a few minutes — anything within this
    /// window is treated as normal rather than tampering.
    /// </summary>
    private static readonly TimeSpan RollbackTolerance = TimeSpan.FromMinutes(5);

    /// <summary>
    /// A static lock so every instance shares it. The read, compare and write in DetectRollback
    /// must not interleave, or a slower caller could overwrite a newer ceiling with an older one.
    /// </summary>
    private static readonly object Gate = new();

    private readonly IEncryptionService _encryption;

    public ClockGuard(IEncryptionService encryption)
    {
        _encryption = encryption;
    }

    /// <summary>
    /// Never earlier than the clock, any stored mark or the floor. Each call also writes that value
    /// back to both stores.
    /// </summary>
    public DateTime GetTrustedUtcNow(DateTime? floorUtc = null)
    {
        DetectRollback(out var trusted, floorUtc);
        return trusted;
    }

    public bool DetectRollback(out DateTime trustedUtcNow, DateTime? floorUtc = null)
    {
        lock (Gate)
        {
            var now = DateTime.UtcNow;
            var hwm = ReadHighWaterMark();
            // Rollback is flagged only when the clock is more than five minutes behind the mark.
            // With a mark of 12:00, 11:56 passes and 11:54 is flagged. With no readable mark this
            // check never fires.
            var rollback = hwm.HasValue && now < hwm.Value - RollbackTolerance;

            var ceiling = now;
            // The ceiling is the later of the clock and the mark, so it never moves backwards.
            if (hwm.HasValue && hwm.Value > ceiling) ceiling = hwm.Value;

            // An external floor (e.g. a Demo start recorded days ago) detects a
            // wind-back even when this particular state store was deleted — the
            // other durable store may still remember. It reports the rollback
            // and lifts the ceiling so the clock still reads as expired.
            if (floorUtc.HasValue)
            {
                // A DateTime of Unspecified kind is treated as local time and converted here.
                var floor = floorUtc.Value.ToUniversalTime();
                if (now < floor - RollbackTolerance) rollback = true;
                if (floor > ceiling) ceiling = floor;
            }

            // Written even when a rollback is flagged, so the mark only ever grows.
            WriteHighWaterMark(ceiling);
            trustedUtcNow = ceiling;
            return rollback;
        }
    }

    /// <summary>Reads every store and returns the newest valid high-water mark.</summary>
    private DateTime? ReadHighWaterMark()
    {
        DateTime? best = null;
        // Both stores are read independently and the newest valid value wins. Deleting or
        // corrupting one store does not lower the mark.
        foreach (var cipher in new[] { ReadFromFile(), ReadFromRegistry() })
        {
            var candidate = Deserialize(cipher);
            if (candidate.HasValue && (!best.HasValue || candidate.Value > best.Value))
                best = candidate.Value;
        }
        return best;
    }

    /// <summary>Writes the ceiling to every store so deleting one does not reset the clock.</summary>
    private void WriteHighWaterMark(DateTime utc)
    {
        var payload = Serialize(utc);
        WriteToFile(payload);
        WriteToRegistry(payload);
    }

    private static string? ReadFromFile()
    {
        try
        {
            var path = Utilities.AppConstants.ClockStateFilePath;
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }
        catch
        {
            return null;
        }
    }

    private static void WriteToFile(string payload)
    {
        try
        {
            Directory.CreateDirectory(Utilities.AppConstants.DatabaseDirectory);
            File.WriteAllText(Utilities.AppConstants.ClockStateFilePath, payload);
        }
        catch
        {
            /* recording the ceiling in one store is enough on its own */
        }
    }

    private const string RegistrySubKey = @"Software\TALROMEX";
    private const string RegistryValueName = "SysState";

    private static string? ReadFromRegistry()
    {
        try
        {
            using var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(RegistrySubKey);
            return key?.GetValue(RegistryValueName) as string;
        }
        catch
        {
            return null;
        }
    }

    private static void WriteToRegistry(string payload)
    {
        try
        {
            using var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(RegistrySubKey);
            key?.SetValue(RegistryValueName, payload, Microsoft.Win32.RegistryValueKind.String);
        }
        catch
        {
            /* per-user-write only — if HKCU is blocked, just go quiet */
        }
    }

    private string Serialize(DateTime utc)
    {
        // Invariant culture here matches the invariant parse in Deserialize, so the value
        // round-trips.
        var ticks = utc.ToUniversalTime().Ticks.ToString(System.Globalization.CultureInfo.InvariantCulture);
        var hmac = _encryption.ComputeHmac(ticks);
        // The HMAC covers the tick string and the whole "ticks|hmac" text is encrypted. A store
        // that fails either step reads as absent.
        return _encryption.Encrypt($"{ticks}|{hmac}");
    }

    private DateTime? Deserialize(string? cipher)
    {
        if (string.IsNullOrWhiteSpace(cipher)) return null;
        try
        {
            var payload = _encryption.Decrypt(cipher.Trim());
            var parts = payload.Split('|');
            // The tick text never contains '|', so a valid payload splits into exactly two parts.
            if (parts.Length != 2) return null;

            var hmac = _encryption.ComputeHmac(parts[0]);
            if (!string.Equals(hmac, parts[1], StringComparison.Ordinal)) return null;

            if (!long.TryParse(parts[0], System.Globalization.NumberStyles.Integer,
                               System.Globalization.CultureInfo.InvariantCulture, out var ticks)) return null;
            // Rejects tick counts the DateTime constructor would not accept.
            if (ticks < DateTime.MinValue.Ticks || ticks > DateTime.MaxValue.Ticks) return null;

            return new DateTime(ticks, DateTimeKind.Utc);
        }
        catch
        {
            return null;
        }
    }
}
