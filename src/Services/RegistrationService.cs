/*
 * Registers an advocate on this machine: form fields are checked in order and the first failure
 * message is returned, then an already registered machine or email is rejected. The license
 * service decides the key type, and a demo key is checked against the demo ledger kept per machine
 * ID. Only after every check passes is the key encrypted and a single active Registration
 * inserted, with RegistrationDate and LastSeenUtc set to the first-run time. A failed check writes
 * nothing; a first demo registration records its start in the ledger before the repository insert.
 */
using Talromex.Models;
using Talromex.Repositories;
using Talromex.Services;
using Talromex.Utilities;
using System;
namespace Talromex.Services;

/// <summary>
/// Orchestrates registration: validates input, verifies the machine ID, decodes
/// the license, enforces the one-time demo, then stores an encrypted key and a
/// first-run UTC date so later launches can determine trial expiry reliably.
/// </summary>
public sealed class RegistrationService : IRegistrationService
{
    private readonly IRegistrationRepository _repository;
    private readonly ILicenseService _licenseService;
    private readonly IDemoLedger _demoLedger;
    private readonly IClockGuard _clockGuard;

    public RegistrationService(
        IRegistrationRepository repository,
        ILicenseService licenseService,
        IDemoLedger demoLedger,
        IClockGuard clockGuard)
    {
        _repository = repository;
        _licenseService = licenseService;
        _demoLedger = demoLedger;
        _clockGuard = clockGuard;
    }

    public (bool Success, string Message) Register(
        string advocateName,
        string mobile,
        string email,
        string barCouncilNo,
        string address,
        string city,
        string state,
        string pinCode,
        string machineId,
        string registrationKey)
    {
        if (string.IsNullOrWhiteSpace(advocateName))
            return (false, "Advocate name is required.");

        if (!ValidationHelper.IsValidIndianMobile(mobile))
            return (false, "Enter a valid 10-digit mobile number.");

        if (!ValidationHelper.IsValidEmail(email))
            return (false, "Enter a valid email address.");

        if (string.IsNullOrWhiteSpace(barCouncilNo))
            return (false, "Bar Council registration number is required.");

        if (string.IsNullOrWhiteSpace(address) || string.IsNullOrWhiteSpace(city)
            || string.IsNullOrWhiteSpace(state) || string.IsNullOrWhiteSpace(pinCode))
            return (false, "Complete address details are required.");

        if (_repository.ExistsByMachineId(machineId))
            return (false, "This machine is already registered.");

        if (_repository.ExistsByEmail(email.Trim()))
            return (false, "This email is already registered.");

        var licenseType = _licenseService.GetLicenseType(machineId, registrationKey);
        if (licenseType == LicenseType.None)
            return (false, "Invalid registration key for this machine.");

        // The default first-run time; for a machine whose demo already started, it is replaced by
        // the ledger's recorded start.
        var firstRunUtc = _clockGuard.GetTrustedUtcNow();
        if (licenseType == LicenseType.Demo)
        {
            var demoStart = _demoLedger.GetDemoStart(machineId);
            if (demoStart is { } existingDemoStart)
            {
                // Reject if the current trusted time proves the fixed two-day
                // window since the recorded first run has ended.
                var trustedNow = _clockGuard.GetTrustedUtcNow(existingDemoStart);
                // A demo recorded at day 0, 10:00 UTC ends at day 2, 10:00; at or after that
                // moment registration is refused.
                if (trustedNow >= existingDemoStart.AddDays(2))
                {
                    return (false, "The free trial has already been used on this computer. " +
                                   "Please purchase a full license to continue using TALROMEX.");
                }

                // Re-registering within the window keeps the original start, so the two-day trial
                // is not restarted.
                firstRunUtc = existingDemoStart;
            }
            else
            {
                // Written before the repository insert, so if the insert throws, the ledger still
                // holds this start.
                _demoLedger.RecordDemoStart(machineId, firstRunUtc);
            }
        }

        // Only the encrypted form of the key is stored in the registration.
        var storedKey = _licenseService.EncryptLicenseKeyForStorage(registrationKey);

        // Fields are trimmed; the email is stored in lower case and the mobile number through
        // NormalizeMobile.
        var registration = new Registration
        {
            AdvocateName = advocateName.Trim(),
            MobileNo = ValidationHelper.NormalizeMobile(mobile),
            Email = email.Trim().ToLowerInvariant(),
            BarCouncilNo = barCouncilNo.Trim(),
            Address = address.Trim(),
            City = city.Trim(),
            State = state.Trim(),
            PinCode = pinCode.Trim(),
            MachineId = machineId,
            LicenseKey = storedKey,
            RegistrationDate = firstRunUtc,
            LastSeenUtc = firstRunUtc,
            IsActive = true
        };

        _repository.Insert(registration);
        return (true, "Registration completed successfully.");
    }
}
