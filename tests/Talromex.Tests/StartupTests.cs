/*
 * Checks startup licensing: the demo registration the fixture already performed, the two-day trial
 * it starts, and that registration rejects a blank advocate name.
 */
using Talromex.Models;
using Talromex.Services;

namespace Talromex.Tests;

[Collection("App")]
public sealed class StartupTests
{
    private readonly AppFixture _app;

    public StartupTests(AppFixture app) => _app = app;

    [Fact]
    public void DemoKeyRegistersAndStartsTheTwoDayTrial()
    {
        // The fixture registers with the demo key once and keeps the result, and this test checks
        // that result.
        Assert.Equal((true, "Registration completed successfully."), _app.DemoRegistration);

        var license = _app.Get<ILicenseService>();
        Assert.True(license.HasValidLocalLicense(_app.MachineId));
        var status = license.GetDemoStatus(_app.MachineId);
        Assert.Equal(LicenseType.Demo, status.Type);
        Assert.Equal(2, status.DaysRemaining);
        Assert.False(status.IsExpired || status.IsClockTampered);
    }

    [Fact]
    public void RegistrationRefusesABlankAdvocateName()
    {
        // A name made only of a space counts as blank and is rejected.
        var result = _app.Get<IRegistrationService>().Register(" ", "9876543210", "other@example.com", "MAH/1/2011",
            "1 Road", "Pune", "Maharashtra", "411001", "TALROMEX-OTHER", "ABCDE-ABCDE-ABCDE-ABCDE");

        Assert.Equal((false, "Advocate name is required."), result);
    }
}
