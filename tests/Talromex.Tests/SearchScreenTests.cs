/*
 * Tests the Advanced Search and Update App screens. Controls are driven through Ui, which answers
 * message boxes while it clicks and waits.
 */
using System.Windows.Forms;
using Microsoft.Data.Sqlite;
using Talromex.Forms;
using Talromex.Models;
using Talromex.Services;
using Talromex.Utilities;

namespace Talromex.Tests;

/// <summary>Advanced Search and Update App.</summary>
[Collection("App")]
public sealed class SearchScreenTests
{
    private readonly AppFixture _app;

    public SearchScreenTests(AppFixture app) => _app = app;

    [Fact]
    public void AdvancedCriteriaFindTheRightJudgementAndEmptyOnesRaiseNothing()
    {
        _app.EnsureIndexes();
        var raised = new List<AdvancedSearchCriteria>();
        using var form = _app.Get<AdvancedSearchForm>();
        form.SearchRequested += raised.Add;
        form.Show();

        // Clicking Search with no criteria entered must not raise SearchRequested.
        Ui.Click(form, "btnSearch");
        Assert.Empty(raised);

        Ui.Type(form, "txtApplicant", "Sunita");
        Ui.Type(form, "txtYear", "2018");
        Ui.Click(form, "btnSearch");

        // The raised criteria are passed straight to AdvancedSearch, which must find exactly one
        // judgement.
        var hit = Assert.Single(_app.Get<ILuceneSearchService>().AdvancedSearch(Assert.Single(raised)).Hits);
        Assert.Equal("WP/4410/2018", hit.Get("tblcase.case_number_raw"));
    }

    [Fact]
    public void FailedUpdateDownloadIsLoggedAndTheProgramKeepsRunning()
    {
        using var form = _app.Get<AppUpdateForm>();
        form.Show();
        Ui.Click(form, "btnUpdate");
        // The button is enabled again once the update attempt has finished, and only then is the
        // status read.
        Ui.WaitFor(() => Ui.Control<Button>(form, "btnUpdate").Enabled);

        Assert.Equal("The download failed.", Ui.Control<Label>(form, "lblStatus").Text);
        Assert.False(form.IsDisposed);
        using var connection = SqliteHelper.OpenConnection();
        using var cmd = new SqliteCommand("SELECT COUNT(*) FROM tbl_exception_log WHERE Source = 'AppUpdateForm'", connection);
        // SQLite returns COUNT(*) as a long, which is why the result is cast to long.
        Assert.True((long)cmd.ExecuteScalar()! > 0);
    }
}
