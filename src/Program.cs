/*
 * Builds the dependency container, makes sure the database exists, and then runs the splash form
 * as the message loop's main form. Services, repositories, stores and search services are
 * singletons, so one instance of each is shared for the provider's whole life. Forms are
 * transient, so each request builds a new one. BuildServices is public because the test fixture
 * builds the same container. When Main ends, disposing the provider disposes the disposable
 * objects it created.
 */
using System.Windows.Forms;
using Microsoft.Extensions.DependencyInjection;
using Talromex.Database;
using Talromex.Forms;
using Talromex.Repositories;
using Talromex.Services;

namespace Talromex;

public static class Program
{
    /// <summary>
    /// Windows Forms needs its UI thread to run in a single-threaded apartment, for example for the
    /// clipboard, drag and drop and common dialogs.
    /// </summary>
    [STAThread]
    private static void Main()
    {
        // The using declaration disposes the provider only after Application.Run returns, once the
        // main form has closed. Transient forms resolved from this root provider are tracked by it
        // and are disposed here as well.
        using var services = BuildServices();
        // This runs before any form is resolved, so the database is set up before the first form
        // constructor runs.
        services.GetRequiredService<IDatabaseInitializer>().EnsureCreated();
        // EnableVisualStyles must run before any control is created. The splash form is resolved
        // on the next line, inside the Application.Run argument, so it is built after this call.
        Application.EnableVisualStyles();
        // The splash stays the main form: it closes when the form it opened closes.
        Application.Run(services.GetRequiredService<SplashForm>());
    }

    /// <summary>
    /// The program's container. Forms are transient, because the dashboard disposes the screen it
    /// embeds; the search services and the recent and bookmark lists are single instances, because
    /// the index updates release their readers and the lists cache their files.
    /// </summary>
    public static ServiceProvider BuildServices()
    {
        var services = new ServiceCollection();

        // A singleton is created on its first resolve and then reused. Its dependencies are
        // resolved from the root, so they are singletons too.
        services.AddSingleton<IDatabaseInitializer, DatabaseInitializer>();
        services.AddSingleton<IEncryptionService, EncryptionService>();
        services.AddSingleton<IClockGuard, ClockGuard>();
        services.AddSingleton<IDemoLedger, DemoLedger>();
        services.AddSingleton<IMachineService, MachineService>();
        services.AddSingleton<ILicenseService, LicenseService>();
        services.AddSingleton<IRegistrationService, RegistrationService>();
        services.AddSingleton<IExceptionLogger, ExceptionLogger>();
        services.AddSingleton<IAppUpdateService, AppUpdateService>();

        services.AddSingleton<IRegistrationRepository, RegistrationRepository>();
        services.AddSingleton<IRegistrationKeyRepository, RegistrationKeyRepository>();
        services.AddSingleton<IExceptionLogRepository, ExceptionLogRepository>();
        services.AddSingleton<ICaseRepository, CaseRepository>();
        services.AddSingleton<IClientRepository, ClientRepository>();
        services.AddSingleton<ICaseMySqlRepository, CaseMySqlRepository>();
        services.AddSingleton<IJudgmentRepository, JudgmentRepository>();
        services.AddSingleton<ITaskRepository, TaskRepository>();
        services.AddSingleton<INoticeRepository, NoticeRepository>();
        services.AddSingleton<IDraftRepository, DraftRepository>();
        services.AddSingleton<IInvoiceRepository, InvoiceRepository>();
        // These two stores are registered as their own class, without an interface. Consumers, the
        // tests included, ask for CaseStore and ClientStore directly.
        services.AddSingleton<CaseStore>();
        services.AddSingleton<ClientStore>();

        services.AddSingleton<ILuceneSearchService, LuceneSearchService>();
        services.AddSingleton<ICitationSearchService, CitationSearchService>();
        services.AddSingleton<IActIndexService, ActIndexService>();
        services.AddSingleton<IRecentJudgmentService, RecentJudgmentService>();
        services.AddSingleton<IBookmarkService, BookmarkService>();
        services.AddSingleton<ILuceneIndexService, LuceneIndexService>();
        services.AddSingleton<IJudgementRtfStore, JudgementRtfStore>();

        // Each GetRequiredService call for a transient form builds a new instance, so a form that
        // has been closed and disposed is never handed out again.
        services.AddTransient<SplashForm>();
        services.AddTransient<RegistrationForm>();
        services.AddTransient<DashboardForm>();
        services.AddTransient<FreeTextSearchForm>();
        services.AddTransient<SearchResultsForm>();
        services.AddTransient<CitationSearchForm>();
        services.AddTransient<ActSectionSearchForm>();
        services.AddTransient<RecentJudgmentsForm>();
        services.AddTransient<TasksForm>();
        services.AddTransient<FeesBillingForm>();
        services.AddTransient<AddCaseForm>();
        services.AddTransient<MyCasesForm>();
        services.AddTransient<CaseDiaryForm>();
        services.AddTransient<ClientsForm>();
        services.AddTransient<DraftsTemplatesForm>();
        services.AddTransient<NoticesForm>();
        services.AddTransient<DocumentsForm>();
        services.AddTransient<AdvancedSearchForm>();
        services.AddTransient<AppUpdateForm>();

        // Every call builds a separate container with its own singletons. The test fixture and
        // Main therefore never share instances.
        return services.BuildServiceProvider();
    }
}
