using System.Threading;
using Microsoft.Extensions.DependencyInjection;
using Talromex.Database;
using Talromex.Services;

namespace Talromex.Tests;

/// <summary>
/// The program's own container and database, registered with the Demo Key as a new user would be.
/// Every test shares it, so tests run one at a time in the "App" collection.
/// </summary>
public sealed class AppFixture : IDisposable
{
    private bool _indexed;

    public AppFixture()
    {
        Services.GetRequiredService<IDatabaseInitializer>().EnsureCreated();
        MachineId = Services.GetRequiredService<IMachineService>().GetMachineId();
        var license = Get<ILicenseService>();
        DemoRegistration = Get<IRegistrationService>().Register("Adv. Meera Kulkarni", "9876543210", "meera@example.com",
            "MAH/1234/2010", "12 Court Road", "Pune", "Maharashtra", "411001", MachineId, license.GenerateDemoKeyForMachine(MachineId));
        ApplicationSession.MachineId = MachineId;
        ApplicationSession.CurrentRegistration = license.GetActiveRegistration(MachineId);
    }

    public ServiceProvider Services { get; } = Program.BuildServices();

    public string MachineId { get; }

    public (bool Success, string Message) DemoRegistration { get; }

    public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    /// <summary>Runs Update Record's three index updates from the sample server once.</summary>
    public void EnsureIndexes()
    {
        if (_indexed) return;
        var index = Get<ILuceneIndexService>();
        index.UpdateCaseIndexFromMySql(null!, CancellationToken.None);
        index.UpdateCitationIndexFromMySql(null!, CancellationToken.None);
        index.UpdateActsIndexFromMySql(null!, CancellationToken.None);
        _indexed = true;
    }

    public void Dispose() => Services.Dispose();
}

[CollectionDefinition("App")]
public sealed class AppCollection : ICollectionFixture<AppFixture>
{
}
