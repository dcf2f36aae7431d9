using Talromex.Models;

namespace Talromex.Services;

public sealed class LicenseService : ILicenseService
{
    private readonly Repositories.IRegistrationRepository _registrationRepository;
    private readonly IEncryptionService _encryptionService;
    private readonly IClockGuard _clockGuard;
    private readonly IDemoLedger _demoLedger;

    // Codes are 20 hex chars (80 bits of the HMAC), grouped in 5s with dashes.
    private const int CodeLength = 20;

    public LicenseService(
        Repositories.IRegistrationRepository registrationRepository,
        IEncryptionService encryptionService,
        IClockGuard clockGuard,
        IDemoLedger demoLedger)
    {
        _registrationRepository = registrationRepository;
        _encryptionService = encryptionService;
        _clockGuard = clockGuard;
        _demoLedger = demoLedger;
    }

    /// <summary>
    /// Checks only that an active row holds a demo or full code for this machine. The expiry window
    /// is not checked here.
    /// </summary>
    public bool HasValidLocalLicense(string machineId)
    {
        var registration = _registrationRepository.GetByMachineId(machineId);
        if (registration == null || !registration.IsActive) return false;

        // The local license stores the plaintext code encrypted at rest.
        // Decrypt and validate.
        try
        {
            // The stored key is ciphertext from EncryptLicenseKeyForStorage. Any decrypt failure
            // returns false.
            var enteredKey = _encryptionService.Decrypt(registration.LicenseKey);
            return ValidateRegistrationKey(machineId, enteredKey);
        }
        catch
        {
            return false;
        }
    }


    public Models.Registration? GetActiveRegistration(string machineId) =>
        _registrationRepository.GetByMachineId(machineId);

    /// <summary>
    /// Evaluates the local demo/licence window against the trusted
    /// clock. Expired or clock-tampered registrations are deleted.
    /// No registration means <see cref="DemoStatus.None"/>.
    /// </summary>
    public DemoStatus GetDemoStatus(string machineId)
    {
        var registration = _registrationRepository.GetByMachineId(machineId);
        if (registration == null) return DemoStatus.None;

        // Defaults to Demo, so a key that cannot be read or does not verify gets the two-day
        // window.
        var type = LicenseType.Demo;
        try
        {
            var decryptedKey = _encryptionService.Decrypt(registration.LicenseKey);
            var verified = GetLicenseType(machineId, decryptedKey);
            if (verified != LicenseType.None) type = verified;
        }
        catch { /* unreadable key: assume the shorter demo window */ }

        // Full runs 365 days and Demo runs 2 from the start. A demo started at noon expires at
        // noon two days later.
        var days = type == LicenseType.Full ? 365 : 2;
        var start = registration.RegistrationDate;

        // For a demo, the effective start is the earlier of the registration
        // date and the DemoLedger anchor; the anchor is recorded on first
        // evaluation.
        if (type == LicenseType.Demo)
        {
            var ledgerStart = _demoLedger.GetDemoStart(machineId);
            // An earlier ledger anchor wins. The anchor is recorded only when none exists, and
            // RecordDemoStart itself keeps the earliest value.
            if (ledgerStart.HasValue && ledgerStart.Value < start) start = ledgerStart.Value;
            else if (!ledgerStart.HasValue) _demoLedger.RecordDemoStart(machineId, start);
        }

        var expiry = start.AddDays(days);
        // The later of LastSeenUtc and the start becomes the floor. A clock more than five minutes
        // behind it counts as rollback even if the clock stores were deleted.
        var lastIssue = registration.LastSeenUtc > start ? registration.LastSeenUtc : start;

        var rollback = _clockGuard.DetectRollback(out var trusted, floorUtc: lastIssue);
        // LastSeenUtc only moves forward. A failed update is ignored.
        if (trusted > registration.LastSeenUtc)
        {
            // Persist the real high-water mark even on expired/tampered hits
            // so the next launch remembers this machine has seen the future.
            registration.LastSeenUtc = trusted;
            try { _registrationRepository.Update(registration); } catch { /* swallow */ }
        }

        // Rounded up, so 0.3 days left shows 1. Past expiry it is clamped to 0.
        var daysRemaining = (int)Math.Ceiling((expiry - trusted).TotalDays);
        if (daysRemaining < 0) daysRemaining = 0;

        // Window-expired and clock-tampered are different
        // facts and are reported separately: a rolled-back
        // system clock must not masquerade as a plain expiry.
        // Either way the row is stale — drop it.
        var isExpired = trusted > expiry;
        var isTampered = rollback;
        if (isExpired || isTampered)
        {
            // Deletes every registration row, not just this machine's. The status returned below
            // still reports HasRegistration for this call.
            try { _registrationRepository.DeleteAll(); } catch { /* swallow */ }
        }

        return new DemoStatus
        {
            HasRegistration = true,
            Type = type,
            StartDate = start,
            ExpiryDate = expiry,
            DaysRemaining = daysRemaining,
            IsExpired = isExpired,
            IsClockTampered = isTampered
        };
    }


    public bool ValidateRegistrationKey(string machineId, string registrationKey) =>
        GetLicenseType(machineId, registrationKey) != LicenseType.None;

    /// <summary>
    /// Classifies a code as a full licence, a demo code, or nothing, by
    /// comparing it with the codes derived for this machine.
    /// </summary>
    public LicenseType GetLicenseType(string machineId, string? registrationKey)
    {
        if (string.IsNullOrWhiteSpace(machineId) || string.IsNullOrWhiteSpace(registrationKey))
            return LicenseType.None;

        // Case-insensitive, dash-insensitive comparison.
        var enteredChars = new string(registrationKey.Where(char.IsLetterOrDigit).ToArray()).ToUpperInvariant();

        // Anything but 20 characters is rejected before any HMAC is computed.
        if (enteredChars.Length != CodeLength) return LicenseType.None;

        // The type name is part of the HMAC input, so the full and demo codes for one machine
        // differ.
        if (enteredChars == DeriveRawCode(machineId, LicenseType.Full)) return LicenseType.Full;
        if (enteredChars == DeriveRawCode(machineId, LicenseType.Demo)) return LicenseType.Demo;
        return LicenseType.None;
    }

    /// <summary>
    /// Encrypts the plaintext code for local storage, so the entry form can
    /// re-display it.
    /// </summary>
    public string EncryptLicenseKeyForStorage(string plainKey) =>
        _encryptionService.Encrypt(plainKey.Trim().ToUpperInvariant());

    /// <summary>
    /// Returns the formatted full-licence code for a given machine.
    /// </summary>
    public string GenerateLicenseKeyForMachine(string machineId, int year = 2026) =>
        FormatCode(DeriveRawCode(machineId, LicenseType.Full));

    /// <summary>
    /// Returns the formatted demo code for a given machine.
    /// </summary>
    public string GenerateDemoKeyForMachine(string machineId) =>
        FormatCode(DeriveRawCode(machineId, LicenseType.Demo));

    /// <summary>
    /// Needs at least 20 characters. DeriveRawCode always returns exactly 20.
    /// </summary>
    private static string FormatCode(string code) =>
        string.Join("-",
            code.Substring(0, 5),
            code.Substring(5, 5),
            code.Substring(10, 5),
            code.Substring(15, 5));

    private string DeriveRawCode(string machineId, LicenseType type)
    {
        var typePrefix = type == LicenseType.Full ? "FULL" : "DEMO";
        // The machine id is used exactly as given, so a differently cased or padded id yields a
        // different code.
        var data = machineId + "|" + typePrefix + "|TALROMEX";
        var hash = _encryptionService.ComputeHmac(data);

        // ComputeHmac returns a 64-char hex string. We truncate to 20 chars (80 bits of
        // the original SHA-256) and uppercase. The final code is displayed as
        // four dash-separated groups of 5 chars.
        return hash.Substring(0, CodeLength).ToUpperInvariant();
    }
}
