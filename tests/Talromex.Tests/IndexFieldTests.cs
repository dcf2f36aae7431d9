/*
 * Tests what the services read back from the built indexes: act title suggestions, the latest case
 * modification date, the text shown for a judgement that has no RTF, and that a cancelled
 * case-index update leaves the index and its sync date unchanged. All tests share the AppFixture
 * of the "App" collection. MaxDoc opens the judgement index directory afresh on each call, so it
 * counts only what an update has committed.
 */
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Lucene.Net.Index;
using Lucene.Net.Store;
using Talromex.Forms;
using Talromex.Services;
using Talromex.Utilities;

namespace Talromex.Tests;

/// <summary>Values read back from the "_raw" fields, and a cancelled update.</summary>
[Collection("App")]
public sealed class IndexFieldTests
{
    private readonly AppFixture _app;

    public IndexFieldTests(AppFixture app)
    {
        _app = app;
        // xUnit creates a new instance for every test, so the indexes are ensured before each test
        // that reads them.
        _app.EnsureIndexes();
    }

    [Fact]
    public void ActTitlesAreSuggestedAfterTheActsUpdate()
    {
        var titles = _app.Get<IActIndexService>().GetActTitleSuggestions();

        Assert.Equal(4, titles.Count);
        Assert.Contains("Motor Vehicles Act, 1988", titles);
    }

    [Fact]
    public void LocalLatestDataComesFromTheIndexWithoutASyncFile()
    {
        // With the sync file gone, the latest date has to come from the indexed cases, and the
        // following update is expected to report 0 rows.
        File.Delete(AppConstants.CaseIndexSyncFilePath);

        Assert.Equal(new DateTime(2024, 4, 2, 16, 45, 0), _app.Get<ILuceneSearchService>().GetMaxCaseModifiedDate());
        // A null progress reporter is passed on purpose, so the update has to run without
        // reporting progress.
        Assert.Equal(0, _app.Get<ILuceneIndexService>().UpdateCaseIndexFromMySql(null!, CancellationToken.None));
    }

    [Fact]
    public void JudgementWithoutRtfShowsItsTextInTheViewer()
    {
        var hit = _app.Get<ILuceneSearchService>().FindByJudgementId("104");
        Assert.Null(_app.Get<IJudgementRtfStore>().GetRtf("104"));

        using var form = _app.Get<SearchResultsForm>();
        form.ShowJudgement(hit!);
        form.Show();

        var viewer = Ui.Control<RichTextBox>(form, "_fallbackViewer");
        Ui.WaitFor(() => !viewer.Text.StartsWith("Loading"), 20);
        Assert.Contains("bona fide requirement of the premises", viewer.Text);
    }

    [Fact]
    public void CancelledUpdateLeavesTheIndexAsItWas()
    {
        // An old sync date makes the update treat many rows as new, so progress is reported and
        // there is a point at which to cancel.
        CaseIndexSyncState.Write(new DateTime(2000, 1, 1));
        var before = MaxDoc();
        using var cancel = new CancellationTokenSource();

        // Cancellation is requested from inside the progress callback once at least one item is
        // done, so the update is stopped partway through.
        Assert.Throws<OperationCanceledException>(() => _app.Get<ILuceneIndexService>().UpdateCaseIndexFromMySql(
            new Reporter(p => { if (p.Done >= 1) cancel.Cancel(); }), cancel.Token));

        // An unchanged document count shows that the partial work was not committed.
        Assert.Equal(before, MaxDoc());
        Assert.Equal(new DateTime(2000, 1, 1), CaseIndexSyncState.Read());

        // A cancelled first build commits nothing, so the next one reads every row again.
        System.IO.Directory.Delete(AppConstants.JudgementIndexWritePath, true);
        Assert.Throws<OperationCanceledException>(() => _app.Get<ILuceneIndexService>().UpdateCaseIndexFromMySql(
            new Reporter(p => { if (p.Done >= 1) cancel.Cancel(); }), cancel.Token));
        // No segments file in the fresh directory means the cancelled build committed nothing.
        Assert.Empty(System.IO.Directory.GetFiles(AppConstants.JudgementIndexWritePath, "segments*"));
        // A full rebuild is expected to read as many rows as the index held before.
        Assert.Equal(before, _app.Get<ILuceneIndexService>().UpdateCaseIndexFromMySql(null!, CancellationToken.None));
    }

    /// <summary>
    /// MaxDoc also counts deleted documents, so it shows any committed change, including one that
    /// only replaces documents.
    /// </summary>
    private static int MaxDoc()
    {
        using var directory = FSDirectory.Open(AppConstants.JudgementIndexWritePath);
        using var reader = DirectoryReader.Open(directory);
        return reader.MaxDoc;
    }

    /// <summary>
    /// Report calls the action right away on the calling thread, so the cancellation happens inside
    /// the update call and not later.
    /// </summary>
    private sealed class Reporter : IProgress<IndexProgress>
    {
        private readonly Action<IndexProgress> _report;

        public Reporter(Action<IndexProgress> report) => _report = report;

        public void Report(IndexProgress value) => _report(value);
    }
}
