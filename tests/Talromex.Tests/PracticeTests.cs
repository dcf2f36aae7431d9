/*
 * Tests the task and invoice repositories, the Fees & Billing screen and the exception logger
 * against the local SQLite database. All tests share one database through the "App" collection, so
 * each one uses GUID-based titles, invoice numbers or messages to pick out its own rows. Every
 * test writes through a repository or a screen and then reads the result back with GetAll or a
 * direct SQL query.
 */
using System.Windows.Forms;
using Microsoft.Data.Sqlite;
using Talromex.Forms;
using Talromex.Models;
using Talromex.Repositories;
using Talromex.Services;
using Talromex.Utilities;

namespace Talromex.Tests;

/// <summary>Tasks, Fees &amp; Billing and the exception log, in the local database.</summary>
[Collection("App")]
public sealed class PracticeTests
{
    private readonly AppFixture _app;

    public PracticeTests(AppFixture app) => _app = app;

    [Fact]
    public void TaskIsSavedCompletedAndListed()
    {
        var tasks = _app.Get<ITaskRepository>();
        // A due date of yesterday makes an open task overdue, and the GUID keeps the title unique
        // in the shared database.
        var task = new TaskItem { Title = "File rejoinder " + Guid.NewGuid(), DueDate = DateTime.Today.AddDays(-1) };
        task.TaskId = tasks.Insert(task);
        Assert.True(tasks.GetAll().Single(t => t.TaskId == task.TaskId).IsOverdue);

        task.Status = "Completed";
        task.CompletedDate = DateTime.Today;
        // After the update the task is read back through GetAll, so the checks cover the stored
        // values and not the object held in memory.
        tasks.Update(task);

        var listed = tasks.GetAll().Single(t => t.TaskId == task.TaskId);
        Assert.True(listed.IsClosed);
        // A completed task is expected not to count as overdue, even though its due date has
        // passed.
        Assert.False(listed.IsOverdue);
        Assert.Equal(DateTime.Today, listed.CompletedDate);
    }

    [Fact]
    public void InvoiceIsSavedAndTheNextNumberFollowsIt()
    {
        var invoices = _app.Get<IInvoiceRepository>();
        var number = invoices.NextInvoiceNo();
        invoices.Insert(new InvoiceItem { InvoiceNo = number, ClientName = "Sunita Jadhav", Amount = 15000m, PaidAmount = 5000m, InvoiceDate = DateTime.Today });

        var saved = invoices.GetAll().Single(i => i.InvoiceNo == number);
        // The balance is the amount minus what has been paid: 15000 − 5000 = 10000.
        Assert.Equal(10000m, saved.Balance);
        var prefix = "INV-" + DateTime.Today.Year + "-";
        // Example: if number is "INV-<year>-007", the next number expected is "INV-<year>-008",
        // padded to three digits by "000".
        Assert.Equal(prefix + (int.Parse(number.Substring(prefix.Length)) + 1).ToString("000"), invoices.NextInvoiceNo());

        invoices.Insert(new InvoiceItem { InvoiceNo = prefix + "999", ClientName = "Sunita Jadhav" });
        invoices.Insert(new InvoiceItem { InvoiceNo = prefix + "1000", ClientName = "Sunita Jadhav" });
        // After 999 and 1000, the next number must be 1001. This shows the numbers are compared as
        // numbers, because as text "999" sorts after "1000", and that the padding does not cut off
        // the fourth digit.
        Assert.Equal(prefix + "1001", invoices.NextInvoiceNo());
    }

    [Fact]
    public void EditedInvoiceKeepsItsDescription()
    {
        var invoices = _app.Get<IInvoiceRepository>();
        // The "INV-D-" prefix keeps these invoices out of the yearly "INV-<year>-" numbering.
        var number = "INV-D-" + Guid.NewGuid().ToString("N").Substring(0, 8);
        invoices.Insert(new InvoiceItem { InvoiceNo = number, ClientName = "Sunita Jadhav", Description = "Written statement", Notes = "Cheque awaited", Amount = 8000m });
        invoices.Insert(new InvoiceItem { InvoiceNo = number + "-2", ClientName = "Sunita Jadhav", Description = "Bail application", Amount = 3000m });
        using var form = _app.Get<FeesBillingForm>();
        form.Show();
        // The search text matches both invoices, because the second number starts with the first.
        Ui.Type(form, "txtSearch", number);
        var grid = Ui.Control<DataGridView>(form, "grid");
        // Selecting a row by the invoice in its Tag makes that invoice the current one that the
        // form edits.
        void Select(string no) => grid.CurrentCell = grid.Rows.Cast<DataGridViewRow>().Single(r => ((InvoiceItem)r.Tag).InvoiceNo == no).Cells[0];

        Select(number);
        Ui.Type(form, "txtPaid", "8000");
        Ui.Click(form, "btnSave");
        Select(number + "-2");
        // The test expects text typed into rtbNotes to be saved as the second invoice's
        // Description, with its Notes left empty.
        Ui.Type(form, "rtbNotes", "Bail application and hearing");
        Ui.Click(form, "btnSave");

        var first = invoices.GetAll().Single(i => i.InvoiceNo == number);
        // Saving only a new paid amount must leave the first invoice's description and notes as
        // they were.
        Assert.Equal(("Written statement", "Cheque awaited", 8000m), (first.Description, first.Notes, first.PaidAmount));
        var second = invoices.GetAll().Single(i => i.InvoiceNo == number + "-2");
        Assert.Equal(("Bail application and hearing", ""), (second.Description, second.Notes));
    }

    [Fact]
    public void LoggedExceptionLandsInTheLogTable()
    {
        var message = "Test failure " + Guid.NewGuid();
        _app.Get<IExceptionLogger>().Log(new InvalidOperationException(message), "PracticeTests");

        using var connection = SqliteHelper.OpenConnection();
        // The GUID-based message finds exactly the row this test logged.
        using var cmd = new SqliteCommand("SELECT Source FROM tbl_exception_log WHERE Message = @m", connection);
        cmd.Parameters.AddWithValue("@m", message);
        Assert.Equal("PracticeTests", cmd.ExecuteScalar());
    }
}
