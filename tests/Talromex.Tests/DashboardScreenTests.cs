/*
 * Exercises the drafts, notices and documents screens through their controls. Each test finds its
 * rows by a Guid-tagged title or name, so rows left by other tests in the shared database do not
 * interfere.
 */
using System.Windows.Forms;
using Talromex.Forms;
using Talromex.Models;
using Talromex.Services;

namespace Talromex.Tests;

/// <summary>Drafts &amp; Templates, Notices and Documents.</summary>
[Collection("App")]
public sealed class DashboardScreenTests
{
    private readonly AppFixture _app;

    public DashboardScreenTests(AppFixture app) => _app = app;

    /// <summary>
    /// Makes the row whose first cell equals the title the grid's current row, as a click would.
    /// Single throws when no row or several rows match.
    /// </summary>
    private static void Select(Form form, string title)
    {
        var grid = Ui.Control<DataGridView>(form, "grid");
        grid.CurrentCell = grid.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells[0].Value == title).Cells[0];
    }

    [Fact]
    public void DraftAndTemplateAreSavedAndListedTemplateFirst()
    {
        // The "N" format gives 32 hex digits. Filtering titles by this suffix leaves only the two
        // rows this test saved.
        var tag = Guid.NewGuid().ToString("N");
        using var form = _app.Get<DraftsTemplatesForm>();
        form.Show();
        Ui.Click(form, "btnNew");
        Ui.Type(form, "txtTitle", "Alpha draft " + tag);
        Ui.Click(form, "btnSave");
        Ui.Click(form, "btnNew");
        Ui.Type(form, "txtTitle", "Zeta template " + tag);
        Ui.Pick(form, "cboKind", "Template");
        Ui.Click(form, "btnSave");

        var titles = Ui.Column(form, "grid", 0).Where(t => t.EndsWith(tag)).ToList();
        // The template comes first even though "Zeta" sorts after "Alpha", so the list is not
        // ordered by title alone.
        Assert.Equal(new[] { "Zeta template " + tag, "Alpha draft " + tag }, titles);
    }

    [Fact]
    public void NoticeIsSavedEditedAndListedAsOverdueOnceItsDeadlinePasses()
    {
        var subject = "Demand for arrears " + Guid.NewGuid();
        using var form = _app.Get<NoticesForm>();
        form.Show();
        Ui.Click(form, "btnNew");
        Ui.Type(form, "txtSubject", subject);
        var deadline = Ui.Control<DateTimePicker>(form, "dtpDeadline");
        deadline.Value = DateTime.Today.AddDays(3);
        // Checking the picker marks the deadline as set. A date three days ahead is not overdue
        // yet.
        deadline.Checked = true;
        Ui.Click(form, "btnSave");
        Ui.Pick(form, "cboFilter", "Overdue");
        Assert.DoesNotContain(subject, Ui.Column(form, "grid", 0));

        Ui.Pick(form, "cboFilter", "All Statuses");
        Select(form, subject);
        // Moving the deadline to yesterday and saving should make the notice overdue.
        Ui.Control<DateTimePicker>(form, "dtpDeadline").Value = DateTime.Today.AddDays(-1);
        Ui.Click(form, "btnSave");

        Ui.Pick(form, "cboFilter", "Overdue");
        Assert.Contains(subject, Ui.Column(form, "grid", 0));
        // The overdue flag is also checked on the repository row, not only through the screen's
        // filter.
        Assert.Single(_app.Get<Talromex.Repositories.INoticeRepository>().GetAll(), n => n.Subject == subject && n.IsOverdue);
    }

    [Fact]
    public void DocumentOfAClientIsListedWithTheClientsName()
    {
        var clients = _app.Get<ClientStore>();
        var name = "Imran Qureshi " + Guid.NewGuid();
        // The client is added through the store directly, so this test depends on no client
        // dialog.
        var id = clients.Add(new ClientItem { Name = name });
        clients.AddDocument(new ClientDocumentItem { ClientId = id, FileName = "sale-deed.pdf", StoredPath = "/tmp/sale-deed.pdf", DocumentType = "Agreement" });

        using var form = _app.Get<DocumentsForm>();
        form.Show();
        Ui.Type(form, "txtSearch", name);

        // Column 0 holds the file name and column 1 the owning client's name.
        Assert.Equal(new[] { "sale-deed.pdf" }, Ui.Column(form, "grid", 0));
        Assert.Equal(new[] { name }, Ui.Column(form, "grid", 1));
    }
}
