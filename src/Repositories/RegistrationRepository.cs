using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Talromex.Models;
using Talromex.Services;
using Talromex.Utilities;

namespace Talromex.Repositories;

/// <summary>
/// Stores registrations in an encrypted flat file instead of a database table.
///
/// The whole list is serialised to a single text blob (one line per registration, fields
/// separated by <c>|</c>, every field Base64-encoded so values containing pipes survive),
/// then encrypted with <see cref="IEncryptionService.Encrypt"/>. Every read/write is a full
/// decrypt→parse or serialise→encrypt→write round trip under a single <see cref="FileGate"/> lock.
/// </summary>
public sealed class RegistrationRepository : IRegistrationRepository
{
    /// <summary>One lock guards every read & write of the registration file. Static so the
    /// singleton service and any other caller can never interleave partial writes.</summary>
    private static readonly object FileGate = new();

    /// <summary>
    /// Base64 output never contains '|', so this separator cannot appear inside an encoded field.
    /// </summary>
    private const char FieldSeparator = '|';
    /// <summary>
    /// This is the minimum a line needs to be parsed. Serialize writes a fourteenth field
    /// (LastSeenUtc), so older 13-field lines still load.
    /// </summary>
    private const int FieldCount = 13;

    private readonly IEncryptionService _encryption;

    public RegistrationRepository(IEncryptionService encryption)
    {
        _encryption = encryption;
    }

    /// <summary>
    /// The match ignores case and returns the first hit if there are duplicates. Each lookup
    /// decrypts and parses the whole file.
    /// </summary>
    public Registration? GetByMachineId(string machineId)
        => ReadAll().FirstOrDefault(r => string.Equals(r.MachineId, machineId, StringComparison.OrdinalIgnoreCase));

    public Registration? GetByEmail(string email)
        => ReadAll().FirstOrDefault(r => string.Equals(r.Email, email, StringComparison.OrdinalIgnoreCase));

    public bool ExistsByMachineId(string machineId) => GetByMachineId(machineId) is not null;

    public bool ExistsByEmail(string email) => GetByEmail(email) is not null;

    // ---- Writes ----

    /// <summary>Appends a new registration, auto-assigning the next numeric RegistrationId.</summary>
    public int Insert(Registration registration)
    {
        lock (FileGate)
        {
            var all = ReadAllUnlocked();
            // The id is the highest existing id plus one, so ids 1, 2, 5 give 6, and an empty or
            // missing file gives 1. It is computed inside the lock so two inserts cannot get the
            // same id.
            int nextId = all.Count == 0 ? 1 : all.Max(r => r.RegistrationId) + 1;
            registration.RegistrationId = nextId;

            // Only default dates are filled in, and caller-supplied dates are kept. IsActive is
            // forced to true whatever the caller passed.
            if (registration.RegistrationDate == default)
                registration.RegistrationDate = DateTime.UtcNow;
            if (registration.LastSeenUtc == default)
                registration.LastSeenUtc = registration.RegistrationDate;
            registration.IsActive = true;

            all.Add(registration);
            WriteAllUnlocked(all);
            return nextId;
        }
    }

    public void Update(Registration registration)
    {
        lock (FileGate)
        {
            var all = ReadAllUnlocked();
            int index = all.FindIndex(r => r.RegistrationId == registration.RegistrationId);
            // An unknown id is ignored and nothing is written.
            if (index < 0) return;

            // This replaces the whole record, so the caller must supply every field, not just the
            // changed ones.
            all[index] = registration;
            WriteAllUnlocked(all);
        }
    }

    /// <summary>Deletes every stored registration by removing the file.</summary>
    public void DeleteAll()
    {
        lock (FileGate)
        {
            // After this, reads return an empty list and the next Insert starts again at id 1.
            var path = AppConstants.RegistrationFilePath;
            if (File.Exists(path))
                File.Delete(path);
        }
    }

    // ---- File I/O ----

    private List<Registration> ReadAll()
    {
        lock (FileGate)
            return ReadAllUnlocked();
    }

    /// <summary>
    /// Reads and decrypts the whole file. A missing/empty/corrupt/undecryptable file yields an
    /// empty list instead of throwing. Requires <see cref="FileGate"/> to already be held by the caller.
    /// </summary>
    private List<Registration> ReadAllUnlocked()
    {
        try
        {
            var path = AppConstants.RegistrationFilePath;
            if (!File.Exists(path))
                return new List<Registration>();

            // Trimming drops trailing whitespace and newlines before the blob is handed to
            // Decrypt.
            var blob = File.ReadAllText(path, Encoding.UTF8).Trim();
            if (blob.Length == 0)
                return new List<Registration>();

            var plain = _encryption.Decrypt(blob);
            return Parse(plain);
        }
        catch
        {
            // IO, decryption and parse failures all end up here as an empty list.
            return new List<Registration>();
        }
    }

    /// <summary>Serialises, encrypts, and overwrites the file. Requires <see cref="FileGate"/> to already be held.</summary>
    private void WriteAllUnlocked(IEnumerable<Registration> items)
    {
        Directory.CreateDirectory(AppConstants.DatabaseDirectory);

        var plain = Serialize(items);
        var encrypted = _encryption.Encrypt(plain);

        // The whole file is overwritten on every write, never appended to.
        File.WriteAllText(AppConstants.RegistrationFilePath, encrypted, Encoding.UTF8);
    }

    // ---- Serialisation ----

    private static string Serialize(IEnumerable<Registration> items)
    {
        var sb = new StringBuilder();
        foreach (var r in items)
        {
            // The array order is the file layout and Parse reads by these same indices, so new
            // fields may only be added at the end. Dates are written as UTC in round-trip "o"
            // format.
            var fields = new[]
            {
                r.RegistrationId.ToString(CultureInfo.InvariantCulture),
                r.AdvocateName,
                r.MobileNo,
                r.Email,
                r.BarCouncilNo,
                r.Address,
                r.City,
                r.State,
                r.PinCode,
                r.MachineId,
                r.LicenseKey,
                r.RegistrationDate.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture),
                r.IsActive ? "1" : "0",
                (r.LastSeenUtc == default ? r.RegistrationDate : r.LastSeenUtc)
                    .ToUniversalTime().ToString("o", CultureInfo.InvariantCulture),
            };
            sb.AppendLine(string.Join(FieldSeparator.ToString(), fields.Select(Encode)));
        }
        return sb.ToString();
    }

    private static List<Registration> Parse(string plain)
    {
        var list = new List<Registration>();
        // AppendLine may emit "\r\n". Splitting on '\n' and trimming each line removes the
        // leftover '\r'.
        foreach (var line in plain.Split('\n'))
        {
            var trimmed = line.Trim();
            if (trimmed.Length == 0) continue;

            var f = trimmed.Split(FieldSeparator);
            if (f.Length < FieldCount) continue; // malformed/truncated line — skip, don't throw

            // The date is parsed once and reused as the LastSeenUtc fallback.
            var date = ParseDate(Decode(f[11]));
            list.Add(new Registration
            {
                RegistrationId = int.TryParse(Decode(f[0]), out var id) ? id : 0,
                AdvocateName = Decode(f[1]),
                MobileNo = Decode(f[2]),
                Email = Decode(f[3]),
                BarCouncilNo = Decode(f[4]),
                Address = Decode(f[5]),
                City = Decode(f[6]),
                State = Decode(f[7]),
                PinCode = Decode(f[8]),
                MachineId = Decode(f[9]),
                LicenseKey = Decode(f[10]),
                RegistrationDate = date,
                IsActive = Decode(f[12]) == "1",
                // Lines without the 14th field fall back to RegistrationDate.
                LastSeenUtc = f.Length > FieldCount ? ParseDate(Decode(f[13])) : date,
            });
        }
        return list;
    }

    /// <summary>
    /// An unparsable date becomes the current UTC time instead of dropping the line.
    /// </summary>
    private static DateTime ParseDate(string value)
        => DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var dt)
            ? dt
            : DateTime.UtcNow;

    /// <summary>
    /// Null is stored as an empty string, so null reads back as "".
    /// </summary>
    private static string Encode(string? value)
        => Convert.ToBase64String(Encoding.UTF8.GetBytes(value ?? string.Empty));

    /// <summary>
    /// Invalid Base64 decodes to an empty string, so a bad id field then parses as 0.
    /// </summary>
    private static string Decode(string value)
    {
        try
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(value));
        }
        catch
        {
            return string.Empty;
        }
    }
}
