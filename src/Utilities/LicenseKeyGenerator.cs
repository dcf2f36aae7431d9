using Talromex.Repositories;
using Talromex.Services;

namespace Talromex.Utilities
{
    /// <summary>
    /// Administrative utility for generating license keys through LicenseService.
    ///
    /// Example (run in an admin session):
    ///   var key = LicenseKeyGenerator.Generate(machineId, 2026);
    /// </summary>
    public static class LicenseKeyGenerator
    {
        public static string Generate(string machineId, int year = 2026)
        {
            // One EncryptionService instance is shared by the repository, clock guard, demo ledger
            // and licence service.
            var encryption = new EncryptionService();
            var licenseService = new LicenseService(
                new RegistrationRepository(encryption), encryption,
                new ClockGuard(encryption), new DemoLedger(encryption));
            // The key depends on machineId and year. The default year applies when the caller
            // omits it.
            return licenseService.GenerateLicenseKeyForMachine(machineId, year);
        }
    }
}
