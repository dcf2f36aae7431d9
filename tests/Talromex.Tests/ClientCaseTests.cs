/*
 * Drives the client and case forms through their named controls, much as a user would, and checks
 * the results in the shared ClientStore and CaseStore. All tests in the App collection share one
 * database, so each test appends a new Guid to its names and looks only at its own rows. Each form
 * is shown before its controls are touched, which raises its Load event first. Helpers return
 * forms or ids so that each test decides when its forms are disposed.
 */
using System.Windows.Forms;
using Talromex.Forms;
using Talromex.Models;
using Talromex.Services;

namespace Talromex.Tests;

/// <summary>Clients, their documents and fees, and the case screens.</summary>
[Collection("App")]
public sealed class ClientCaseTests
{
    /// <summary>
    /// xUnit supplies the one collection fixture shared by every test class in "App".
    /// </summary>
    private readonly AppFixture _app;

    public ClientCaseTests(AppFixture app) => _app = app;

    /// <summary>
    /// The store is resolved on each use, but it is a singleton, so this always gives the same
    /// instance.
    /// </summary>
    private ClientStore Clients => _app.Get<ClientStore>();

    /// <summary>
    /// Types only a name and a mobile number, then saves. It returns the id the dialog reports,
    /// which is greater than zero for a new client and stays 0 when the save is refused.
    /// </summary>
    private int AddClient(string name)
    {
        // The dialog is disposed when the helper returns, after SavedClientId has been read.
        using var dialog = new AddEditClientForm(_app.Get<IExceptionLogger>(), Clients);
        dialog.Show();
        Ui.Type(dialog, "txtName", name);
        Ui.Type(dialog, "txtMobile", "98765 43210");
        Ui.Click(dialog, "btnSave");
        return dialog.SavedClientId;
    }

    [Fact]
    public void ClientIsAddedThenEdited()
    {
        // The Guid suffix keeps the name unique across runs against the same database, so the
        // duplicate name check cannot refuse it.
        var id = AddClient("Kavita Rao " + Guid.NewGuid());
        Assert.True(id > 0);

        // Passing an existing client opens the dialog for editing. The test then expects the same
        // id back rather than a new row.
        using var edit = new AddEditClientForm(_app.Get<IExceptionLogger>(), Clients, Clients.GetById(id));
        edit.Show();
        Ui.Type(edit, "txtCity", "Nagpur");
        Ui.Click(edit, "btnSave");

        Assert.Equal(id, edit.SavedClientId);
        Assert.Equal("Nagpur", Clients.GetById(id).City);
    }

    [Fact]
    public void SecondClientWithTheSameNameIsRefused()
    {
        var name = "Deepak Shinde " + Guid.NewGuid();
        AddClient(name);

        using var dialog = new AddEditClientForm(_app.Get<IExceptionLogger>(), Clients);
        dialog.Show();
        // The duplicate is typed in upper case. The refusal shows the name check ignores case.
        Ui.Type(dialog, "txtName", name.ToUpperInvariant());

        Assert.Equal(1, Ui.Click(dialog, "btnSave"));
        // A refused save leaves SavedClientId at 0, and the store still holds exactly one client
        // with that name under a case-insensitive comparison.
        Assert.Equal(0, dialog.SavedClientId);
        Assert.Single(Clients.GetAll(), c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    [Fact]
    public void DocumentAttachedToAClientIsListed()
    {
        var id = AddClient("Farah Khan " + Guid.NewGuid());
        using var type = new DocumentTypeForm();
        Ui.Pick(type, "cboType", "Agreement");
        Ui.Type(type, "txtDescription", "Leave and licence agreement");
        // The document row goes straight into the store, without a file dialog. Only the type and
        // description come from DocumentTypeForm.
        Clients.AddDocument(new ClientDocumentItem { ClientId = id, FileName = "lease.pdf", StoredPath = "/tmp/lease.pdf", DocumentType = type.SelectedType, Description = type.Description });

        // A new client has exactly one document, so Assert.Single also returns that document for
        // the field checks.
        var document = Assert.Single(Clients.GetDocuments(id));
        Assert.Equal(("lease.pdf", "Agreement", "Leave and licence agreement"), (document.FileName, document.DocumentType, document.Description));
    }

    [Fact]
    public void FeePaidInPartThenInFull()
    {
        var id = AddClient("Mohan Lal " + Guid.NewGuid());
        // The block disposes the add dialog before the fees are read back.
        using (var add = new ClientFeeForm(_app.Get<IExceptionLogger>(), Clients, _app.Get<CaseStore>(), id))
        {
            add.Show();
            Ui.Control<NumericUpDown>(add, "numAmount").Value = 10000m;
            Ui.Click(add, "btnSave");
        }
        // A new fee with nothing paid yet is Pending.
        Assert.Equal("Pending", Clients.GetFees(id).Single().Status);

        // Each payment reopens the fee as saved in the store. The paid field is set to a value,
        // not added to, so the second call sets it to the full 10000. Worked example: 10000 - 4000
        // = 6000 outstanding, which gives Partial, and then 10000 - 10000 = 0, which gives Paid.
        void Pay(decimal paid)
        {
            using var edit = new ClientFeeForm(_app.Get<IExceptionLogger>(), Clients, _app.Get<CaseStore>(), id, Clients.GetFees(id).Single());
            edit.Show();
            Ui.Control<NumericUpDown>(edit, "numPaid").Value = paid;
            Ui.Click(edit, "btnSave");
        }

        Pay(4000m);
        Assert.Equal(("Partial", 6000m), (Clients.GetFees(id).Single().Status, Clients.GetOutstanding(id)));
        Pay(10000m);
        Assert.Equal(("Paid", 0m), (Clients.GetFees(id).Single().Status, Clients.GetOutstanding(id)));
    }

    /// <summary>
    /// The caller owns and disposes the returned form. Typing the unique name filters the list down
    /// to that client.
    /// </summary>
    private ClientsForm OpenClients(string name)
    {
        var form = _app.Get<ClientsForm>();
        form.Show();
        Ui.Type(form, "txtSearch", name);
        return form;
    }

    [Fact]
    public void LeavingClientsWithAClientSelectedRaisesNothing()
    {
        // This test passes when disposing the form, with the client selected, throws nothing. The
        // document and the fee give both detail tabs data to show.
        var name = "Ravi Joshi " + Guid.NewGuid();
        var id = AddClient(name);
        Clients.AddDocument(new ClientDocumentItem { ClientId = id, FileName = "vakalatnama.pdf", StoredPath = "/tmp/vakalatnama.pdf", DocumentType = "Agreement" });
        Clients.AddFee(new ClientFeeItem { ClientId = id, FeeType = "Appearance", Amount = 2500m });
        var form = OpenClients(name);
        // The documents grid lists only the selected client's documents, so seeing its one file
        // confirms the client is selected.
        Assert.Equal(new[] { "vakalatnama.pdf" }, Ui.Column(form, "documentsGrid", 0));

        // The explicit Dispose is the action under test; any exception it raises fails the test.
        form.Dispose();
    }

    [Fact]
    public void FeeAddedOnTheClientsScreenShowsInTheClientsOutstanding()
    {
        var name = "Anita Desai " + Guid.NewGuid();
        AddClient(name);
        using var form = OpenClients(name);
        // The fee dialog opened by btnAddFee is filled from a Windows Forms timer. Its Tick runs
        // from the message loop, so it can reach the dialog while the click is still in progress.
        using var fill = new Timer { Interval = 50 };
        fill.Tick += (_, _) =>
        {
            // Each tick returns without doing anything until a ClientFeeForm is among the open
            // forms.
            if (Application.OpenForms.OfType<ClientFeeForm>().FirstOrDefault() is not { } fee) return;
            Ui.Control<NumericUpDown>(fee, "numAmount").Value = 5000m;
            Ui.Click(fee, "btnSave");
        };
        fill.Start();
        Ui.Control<TabControl>(form, "detailTabs").SelectedTab = Ui.Control<TabPage>(form, "tabFees");
        Ui.Click(form, "btnAddFee");

        // Column 3 shows the client's outstanding amount with a rupee sign and two decimals, so
        // 5000 shows as "₹ 5,000.00".
        Assert.Equal(new[] { "₹ 5,000.00" }, Ui.Column(form, "clientsGrid", 3));
    }

    /// <summary>
    /// Fills every other required field from fixed list entries, so only the case number varies
    /// between tests. The caller disposes the form.
    /// </summary>
    private AddCaseForm FillCase(string caseNumber)
    {
        var form = _app.Get<AddCaseForm>();
        form.Show();
        Ui.Pick(form, "cboCaseType", CaseStore.CaseTypes[0]);
        Ui.Type(form, "txtCaseNumber", caseNumber);
        Ui.Pick(form, "cboCourt", CaseStore.Courts[1]);
        Ui.Type(form, "txtPetitioner", "Ganesh More");
        Ui.Type(form, "txtRespondent", "State of Maharashtra");
        Ui.Pick(form, "cboAppearingFor", CaseStore.AppearingForParties[0]);
        Ui.Pick(form, "cboStage", "Admission");
        Ui.Pick(form, "cboStatus", "Pending");
        return form;
    }

    [Fact]
    public void CaseAddedForAClientShowsInMyCasesAndOnItsHearingDay()
    {
        var clientName = "Sneha Patil " + Guid.NewGuid();
        var clientId = AddClient(clientName);
        // The number uses the first six hex digits of a Guid, for example "WP/3f9a1c/2026", so it
        // is unique in the shared database.
        var caseNumber = "WP/" + Guid.NewGuid().ToString("N").Substring(0, 6) + "/2026";
        using (var form = FillCase(caseNumber))
        {
            var picker = Ui.Control<ComboBox>(form, "cboClient");
            // Selects the client by its display text. Single throws if the name matched no item or
            // several, which the Guid suffix prevents.
            picker.SelectedItem = picker.Items.Cast<object>().Single(o => o.ToString() == clientName);
            var hearing = Ui.Control<DateTimePicker>(form, "dtpNextHearing");
            hearing.Value = DateTime.Today;
            // The date counts as set only while the picker is checked. A hearing dated today
            // should make the case show in the diary.
            hearing.Checked = true;
            Assert.Equal(1, Ui.Click(form, "btnSave"));
        }

        // Single finds the saved case by its unique number and throws if the save added none or
        // more than one.
        var saved = _app.Get<CaseStore>().GetAll().Single(c => c.CaseNumber == caseNumber);
        Assert.Equal((clientId, clientName), (saved.ClientId, saved.ClientName));
        using var myCases = _app.Get<MyCasesForm>();
        myCases.Show();
        // Column 0 of both the My Cases grid and the Case Diary grid holds the case number.
        Assert.Contains(caseNumber, Ui.Column(myCases, "grid", 0));
        using var diary = _app.Get<CaseDiaryForm>();
        diary.Show();
        Assert.Contains(caseNumber, Ui.Column(diary, "grid", 0));
    }

    [Fact]
    public void CaseWithABlankNumberIsRefused()
    {
        // The count is taken before the attempt, so a refused save can be checked as adding no
        // row. An exact total works only because tests in the App collection run one at a time.
        var before = _app.Get<CaseStore>().GetAll().Count;
        // A number of spaces only is blank once trimmed.
        using var form = FillCase("  ");

        Assert.Equal(1, Ui.Click(form, "btnSave"));
        Assert.Equal("Case / registration number is required.", Ui.Control<Label>(form, "lblStatus").Text);
        Assert.Equal(before, _app.Get<CaseStore>().GetAll().Count);
    }
}
