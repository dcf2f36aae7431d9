/*
 * Drives the splash, registration and dashboard forms, and uses reflection where no public member
 * exists. MenuItem_Click stands in for a sidebar click, and private fields and controls are read
 * by name. The exception log is counted in SQLite before and after an action, so a screen that
 * logs an error fails the test. The registration test deletes every registration and registers
 * again with a demo key, which leaves a valid registration for the tests that follow.
 */
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Data.Sqlite;
using Talromex.Forms;
using Talromex.Models;
using Talromex.Repositories;
using Talromex.Services;
using Talromex.Utilities;

namespace Talromex.Tests;

/// <summary>The splash, registration and the dashboard, as a user reaches them.</summary>
[Collection("App")]
public sealed class DashboardTests
{
    private readonly AppFixture _app;

    public DashboardTests(AppFixture app) => _app = app;

    /// <summary>
    /// The SQLite COUNT(*) comes back as a 64-bit integer, hence the cast to long. The connection
    /// and command are disposed on return.
    /// </summary>
    private static long LoggedExceptions()
    {
        using var connection = SqliteHelper.OpenConnection();
        using var cmd = new SqliteCommand("SELECT COUNT(*) FROM tbl_exception_log", connection);
        return (long)cmd.ExecuteScalar()!;
    }

    [Fact]
    public void DashboardShowsTheAdvocateTheDemoDaysLeftAndTheCaseCounts()
    {
        // Adding one case with this status guarantees a count of at least one, so the wait below
        // can end.
        _app.Get<CaseStore>().Add(new CaseItem { CaseNumber = "CS/" + Guid.NewGuid().ToString("N").Substring(0, 6), Status = "Awaiting Orders" });
        // The count is taken after the add and covers every row in the shared database, including
        // rows from other tests.
        var awaiting = _app.Get<CaseStore>().GetAll().Count(c => c.Status == "Awaiting Orders");

        using var dashboard = _app.Get<DashboardForm>();
        dashboard.Show();

        Assert.Equal("Adv. Meera Kulkarni", Ui.Control<Label>(dashboard, "lblUserName").Text);
        Assert.StartsWith("Demo : 2 day(s) remaining", Ui.Control<Label>(dashboard, "lblFooterValid").Text);
        // _legendValues is a private field of the dashboard, keyed by case status.
        var legend = Ui.Control<Dictionary<string, Label>>(dashboard, "_legendValues")["Awaiting Orders"];
        // Waits until the legend no longer shows its starting "0 (" text, and then checks it
        // against the full count.
        Ui.WaitFor(() => !legend.Text.StartsWith("0 ("), 20);
        Assert.StartsWith(awaiting + " (", legend.Text);
    }

    [Fact]
    public void EverySidebarEntryEmbedsItsScreen()
    {
        // Builds the three search indexes once, before the search screens are opened.
        _app.EnsureIndexes();
        // Some entries open a screen of another name: Case Diary and Hearings / Calendar both
        // embed CaseDiaryForm, Bookmarks embeds RecentJudgmentsForm, and Recycle Bin embeds
        // ModuleForm.
        var screens = new (string Entry, Type Screen)[]
        {
            ("Free Text Search", typeof(FreeTextSearchForm)), ("Advanced Search", typeof(AdvancedSearchForm)),
            ("Citation Search", typeof(CitationSearchForm)), ("Act & Section Search", typeof(ActSectionSearchForm)),
            ("My Cases", typeof(MyCasesForm)), ("Case Diary", typeof(CaseDiaryForm)), ("Hearings / Calendar", typeof(CaseDiaryForm)),
            ("Clients", typeof(ClientsForm)), ("Documents", typeof(DocumentsForm)), ("Drafts & Templates", typeof(DraftsTemplatesForm)),
            ("Notices", typeof(NoticesForm)), ("Tasks", typeof(TasksForm)), ("Bookmarks", typeof(RecentJudgmentsForm)),
            ("Fees & Billing", typeof(FeesBillingForm)), ("Recycle Bin", typeof(ModuleForm)),
        };
        var logged = LoggedExceptions();
        using var dashboard = _app.Get<DashboardForm>();
        dashboard.Show();
        // Each menu control's Tag holds its caption, and the private click handler is invoked with
        // that control as the sender.
        var click = typeof(DashboardForm).GetMethod("MenuItem_Click", BindingFlags.Instance | BindingFlags.NonPublic)!;
        var menu = Ui.Control<FlowLayoutPanel>(dashboard, "menuFlow").Controls.Cast<Control>().ToList();

        foreach (var (entry, screen) in screens)
        {
            Assert.Equal(0, Ui.Answering(DialogResult.OK, () => click.Invoke(dashboard, new object[] { menu.Single(c => (string)c.Tag == entry), EventArgs.Empty })));
            // Runs any queued messages so that work the click posted is done before the embedded
            // screen is read.
            Application.DoEvents();
            // _embeddedChild is the private field holding the screen currently shown inside the
            // dashboard.
            Assert.IsType(screen, Ui.Control<Form>(dashboard, "_embeddedChild"));
        }

        // An equal count means no screen logged an exception while it opened.
        Assert.Equal(logged, LoggedExceptions());
    }

    [Fact]
    public void ReturningToTheDashboardLeavesNoResizeHandlersOfRemovedRows()
    {
        using var dashboard = _app.Get<DashboardForm>();
        dashboard.Show();
        Application.DoEvents();
        var click = typeof(DashboardForm).GetMethod("MenuItem_Click", BindingFlags.Instance | BindingFlags.NonPublic)!;
        var menu = Ui.Control<FlowLayoutPanel>(dashboard, "menuFlow").Controls.Cast<Control>().ToList();
        void Open(string entry) => click.Invoke(dashboard, new object[] { menu.Single(c => (string)c.Tag == entry), EventArgs.Empty });
        var body = Ui.Control<Panel>(dashboard, "recentlyOpenedBody");
        // Mono keeps each event's handlers in the control's Events list under this key.
        var key = typeof(Control).GetField("SizeChangedEvent", BindingFlags.Static | BindingFlags.NonPublic)!.GetValue(null);
        // Component.Events is protected, so it is read through reflection. Its indexer gives null
        // when the key has no handlers, which counts as 0.
        int Handlers() => ((System.ComponentModel.EventHandlerList)typeof(System.ComponentModel.Component)
            .GetProperty("Events", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(body)!)[key]?.GetInvocationList().Length ?? 0;

        // The baseline is taken after the first render. Leaving the dashboard twice and returning
        // twice must leave the same number of SizeChanged handlers on the recent list's panel.
        var before = Handlers();
        Open("My Cases");
        Open("Dashboard");
        Open("Tasks");
        Open("Dashboard");

        Assert.Equal(before, Handlers());
    }

    [Fact]
    public void WithoutARegistrationTheSplashOpensRegistrationAndTheDemoKeyReachesTheDashboard()
    {
        // This removes every registration, including the fixture's, so the splash finds none. The
        // registration below restores one for the same machine.
        _app.Get<IRegistrationRepository>().DeleteAll();
        using var splash = _app.Get<SplashForm>();
        splash.Show();
        Ui.WaitFor(() => Application.OpenForms.OfType<RegistrationForm>().Any(), 20);

        var registration = Application.OpenForms.OfType<RegistrationForm>().Single();
        foreach (var (field, text) in new[] { ("txtAdvocateName", "Adv. Meera Kulkarni"), ("txtMobile", "9876543210"),
                     ("txtEmail", "meera@example.com"), ("txtBarCouncil", "MAH/1234/2010"), ("txtAddress", "12 Court Road"),
                     ("txtCity", "Pune"), ("txtState", "Maharashtra"), ("txtPinCode", "411001") })
            Ui.Type(registration, field, text);
        // The demo key is generated before Register, which the test expects to succeed.
        Ui.Click(registration, "btnGenerateDemoKey");
        Assert.Equal(1, Ui.Click(registration, "btnRegister"));

        // Single also checks that exactly one dashboard is open after registration.
        var dashboard = Application.OpenForms.OfType<DashboardForm>().Single();
        Assert.True(_app.Get<ILicenseService>().HasValidLocalLicense(_app.MachineId));
        dashboard.Close();
        // The splash may be either disposed or just hidden; either passes.
        Assert.True(splash.IsDisposed || !splash.Visible);
    }
}
