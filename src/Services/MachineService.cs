using System;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Text;
namespace Talromex.Services;

public sealed class MachineService : IMachineService
{
    public string GetMachineId()
    {
        // Use the motherboard / system UUID / BIOS fingerprint instead of a MAC
        // address, so the ID stays stable even if adapters change. Generic
        // placeholder values are skipped in favour of the next source, ending
        // with the computer name.
        var fingerprint = GetRawHardwareFingerprint();

        // Only the first 16 hex digits of the 64-digit SHA-256 digest are kept. Changing the hash,
        // the slice or the source tags changes every machine ID already issued.
        using var sha = SHA256.Create();
        var bytes = sha.ComputeHash(Encoding.UTF8.GetBytes(fingerprint));
        var hex = Utilities.CryptoCompat.ToHexString(bytes);
        // Render as a friendly 16-char key, e.g. TALROMEX-XXXX-XXXX-XXXX-XXXX
        return $"TALROMEX-{hex.Substring(0, 4)}-{hex.Substring(4, 4)}-{hex.Substring(8, 4)}-{hex.Substring(12, 4)}".ToUpperInvariant();
    }

    /// <summary>
    /// Sources are tried in fixed order, and the tag keeps equal serials from different sources
    /// apart. Reordering changes the ID on any machine that has more than one usable source.
    /// </summary>
    public string GetRawHardwareFingerprint()
    {
        var board = GetWmiValue("Win32_BaseBoard", "SerialNumber");
        if (!string.IsNullOrWhiteSpace(board))
            return $"MB:{board}";

        var uuid = GetWmiValue("Win32_ComputerSystemProduct", "UUID");
        if (!string.IsNullOrWhiteSpace(uuid))
            return $"UUID:{uuid}";

        var biosSerial = GetWmiValue("Win32_BIOS", "SerialNumber");
        if (!string.IsNullOrWhiteSpace(biosSerial))
            return $"BIOS:{biosSerial}";

        return $"NAME:{Environment.MachineName}";
    }

    private static string GetWmiValue(string className, string property)
    {
        try
        {
            using var searcher = new ManagementObjectSearcher($"SELECT {property} FROM {className}");
            // The first instance with a usable value wins, so a machine reporting several
            // instances always yields the same one.
            foreach (var obj in searcher.Get().Cast<ManagementObject>())
            {
                var value = obj[property]?.ToString()?.Trim();
                if (!string.IsNullOrWhiteSpace(value)
                    && !value.Equals("To be filled by O.E.M.", StringComparison.OrdinalIgnoreCase)
                    && !value.Equals("Default string", StringComparison.OrdinalIgnoreCase)
                    && !value.Equals("00000000-0000-0000-0000-000000000000", StringComparison.OrdinalIgnoreCase)
                    && !value.Equals("None", StringComparison.OrdinalIgnoreCase))
                {
                    return value;
                }
            }
        }
        catch
        {
            // The property/class isn't readable here; the caller falls back to
            // another fingerprint source.
        }
        // Empty means the value was missing, a placeholder, or the query failed. Callers treat all
        // three alike.
        return string.Empty;
    }

}
