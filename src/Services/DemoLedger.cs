using System.IO;

namespace Talromex.Services;

/// <summary>
/// User-hive persistence for <see cref="IDemoLedger"/>. Same dual-store
/// shape as <see cref="ClockGuard"/>: a per-user file AND a per-user registry
/// key, each carrying the same AES+HMAC-protected map. Any error degrades to
/// "no anchor found" — the demo falls back to the registration date rather
/// than bricking the app.
/// </summary>
public sealed class DemoLedger : IDemoLedger
{
    private const string RegistrySubKey = @"Software\TALROMEX";
    private const string RegistryValueName = "DemoState";

    /// <summary>
    /// A static lock shared by all instances. RecordDemoStart reads, merges and rewrites both
    /// stores, and two writers must not overlap.
    /// </summary>
    private static readonly object Gate = new();

    private readonly IEncryptionService _encryption;

    public DemoLedger(IEncryptionService encryption)
    {
        _encryption = encryption;
    }

    public DateTime? GetDemoStart(string machineId)
    {
        // A blank machine id has no entry and is never recorded.
        if (string.IsNullOrWhiteSpace(machineId)) return null;
        lock (Gate)
        {
            // The id is trimmed and upper-cased first, so " abc" and "ABC" share one entry.
            var key = KeyFor(machineId);
            return ReadMerged().TryGetValue(key, out var ticks)
                ? new DateTime(ticks, DateTimeKind.Utc)
                : null;
        }
    }

    public void RecordDemoStart(string machineId, DateTime utc)
    {
        if (string.IsNullOrWhiteSpace(machineId)) return;
        lock (Gate)
        {
            // Merging before the write keeps entries for other machines and the earliest value
            // from either store. Both stores are then rewritten to the same map.
            var map = ReadMerged();
            var key = KeyFor(machineId);
            var ticks = utc.ToUniversalTime().Ticks;
            // Keep the EARLIEST start — never advance it, or resetting the
            // demo could be faked by re-recording a later date.
            if (!map.TryGetValue(key, out var existing) || ticks < existing) map[key] = ticks;
            // Written even when nothing changed, which refills a store that was deleted.
            WriteAll(map);
        }
    }

    /// <summary>
    /// Merges every store, keeping the earliest start per machine. A store
    /// that fails its HMAC contributes nothing — forged stores cannot
    /// shorten the demo, the good stores still count.
    /// </summary>
    private Dictionary<string, long> ReadMerged()
    {
        var merged = new Dictionary<string, long>(StringComparer.Ordinal);
        foreach (var cipher in new[] { ReadFromFile(), ReadFromRegistry() })
        {
            foreach (var kvp in Deserialize(cipher))
            {
                // Earliest start per key wins across stores. A later value in one store never
                // overrides an earlier one in the other.
                if (!merged.TryGetValue(kvp.Key, out var existing) || kvp.Value < existing)
                    merged[kvp.Key] = kvp.Value;
            }
        }
        return merged;
    }

    private void WriteAll(Dictionary<string, long> map)
    {
        var payload = Serialize(map);
        WriteToFile(payload);
        WriteToRegistry(payload);
    }

    private static string KeyFor(string machineId) =>
        Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(machineId.Trim().ToUpperInvariant()));

    private static string? ReadFromFile()
    {
        try
        {
            var path = Utilities.AppConstants.DemoLedgerFilePath;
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
            File.WriteAllText(Utilities.AppConstants.DemoLedgerFilePath, payload);
        }
        catch { /* one store being writable is sufficient */ }
    }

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
        catch { /* one store being writable is sufficient */ }
    }

    /// <summary>
    /// Serializes as "base64(machineKey)=ticks;...", then wraps it in
    /// AES+HMAC like the clock anchor.
    /// </summary>
    private string Serialize(Dictionary<string, long> map)
    {
        // Entries are joined with ';'. An empty map gives an empty payload, which Deserialize
        // accepts as an empty map.
        var payload = string.Join(";",
            map.Select(kvp => kvp.Key + "=" + kvp.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)));
        var hmac = _encryption.ComputeHmac(payload);
        return _encryption.Encrypt($"{payload}|{hmac}");
    }

    private Dictionary<string, long> Deserialize(string? cipher)
    {
        var map = new Dictionary<string, long>(StringComparer.Ordinal);
        if (string.IsNullOrWhiteSpace(cipher)) return map;
        try
        {
            var plain = _encryption.Decrypt(cipher.Trim());
            // The HMAC is hex and has no '|', so the last '|' separates the data from its HMAC.
            var split = plain.LastIndexOf('|');
            if (split < 0) return map;
            var data = plain.Substring(0, split);
            var hmac = plain.Substring(split + 1);
            // An HMAC mismatch discards the whole store, not single entries.
            if (!string.Equals(_encryption.ComputeHmac(data), hmac, StringComparison.Ordinal)) return map;
            if (data.Length == 0) return map;

            foreach (var entry in data.Split(';'))
            {
                var eq = entry.IndexOf('=');
                // A missing or empty key, an unparsable value or an out-of-range tick count skips
                // only that entry. The other entries are kept.
                if (eq <= 0 ||
                    !long.TryParse(entry.Substring(eq + 1), System.Globalization.NumberStyles.Integer,
                        System.Globalization.CultureInfo.InvariantCulture, out var ticks) ||
                    ticks < DateTime.MinValue.Ticks || ticks > DateTime.MaxValue.Ticks)
                {
                    continue;
                }
                // Within one store a repeated key keeps the last value seen.
                map[entry.Substring(0, eq)] = ticks;
            }
        }
        catch { /* tampered store: treat as absent */ }
        return map;
    }
}
