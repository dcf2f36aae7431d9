/*
 * Declares license queries keyed by a machine id: local license check, active Registration, demo
 * status, key validation and the LicenseType for a key. It also declares helpers that produce key
 * strings, one for storage and two for a given machine.
 */
using Talromex.Models;

namespace Talromex.Services
{
    public interface ILicenseService
    {
        bool HasValidLocalLicense(string machineId);

        Registration GetActiveRegistration(string machineId);

        DemoStatus GetDemoStatus(string machineId);

        bool ValidateRegistrationKey(string machineId, string registrationKey);

        LicenseType GetLicenseType(string machineId, string registrationKey);

        string EncryptLicenseKeyForStorage(string plainKey);

        string GenerateLicenseKeyForMachine(string machineId, int year = 2026);

        string GenerateDemoKeyForMachine(string machineId);
    }
}
