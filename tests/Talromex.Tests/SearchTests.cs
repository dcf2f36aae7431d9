/*
 * Tests the free-text, citation and highlighted searches on the indexes that the fixture ensures,
 * plus bookmark storage and RTF lookup. Each test reads shared data from the "App" collection
 * fixture. The bookmark test locks the bookmark file on disk to check what the service does when
 * it cannot read the file.
 */
using System.Globalization;
using System.Threading;
using System.IO;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Talromex.Forms;
using Talromex.Services;
using Talromex.Utilities;

namespace Talromex.Tests;

/// <summary>Update Record from the sample judgement server, then the searches it feeds.</summary>
[Collection("App")]
public sealed class SearchTests
{
    private readonly AppFixture _app;

    public SearchTests(AppFixture app)
    {
        _app = app;
        _app.EnsureIndexes();
    }

    [Fact]
    public void FreeTextSearchFindsAJudgementByAWordOfItsText()
    {
        var result = _app.Get<ILuceneSearchService>().FreeTextSearch("multiplier");

        var hit = Assert.Single(result.Hits);
        Assert.Equal("CA/981/2016", hit.Get("tblcase.case_number_raw"));
    }

    [Fact]
    public void FreeTextSearchOfOnlyStopWordsFindsNothing()
    {
        // A query made only of stop words is expected to give no hits and not to match every
        // document.
        Assert.Empty(_app.Get<ILuceneSearchService>().FreeTextSearch("the of and").Hits);
    }

    [Fact]
    public void CitationSearchFindsByJournalAndYear()
    {
        // The last two criteria are passed as empty strings, so the search is filtered by journal
        // and year alone.
        var found = _app.Get<ICitationSearchService>().Search("MH L J", "2019", "", "");

        var citation = Assert.Single(found);
        Assert.Equal("102", citation.JudgementId);
        Assert.Equal("2019 4 MH L J 78", citation.Reference);
    }

    [Fact]
    public void HighlightedJudgementKeepsItsEncodedCharactersWhole()
    {
        using var form = _app.Get<SearchResultsForm>();
        form.Search("premises 39");
        form.Show();

        // BuildJudgementHtml is private, so it is called through reflection with the judgement
        // found by id.
        var html = (string)typeof(SearchResultsForm).GetMethod("BuildJudgementHtml", BindingFlags.Instance | BindingFlags.NonPublic)!
            .Invoke(form, new object[] { _app.Get<ILuceneSearchService>().FindByJudgementId("104")! })!;
        // The search included "39", so highlighting must not break the "&#39;" entity apart.
        Assert.Contains("son&#39;s business", html);
        Assert.Contains("<span style=\"background-color:#ffff00;\">premises</span>", html);
    }

    [Fact]
    public void BookmarksAreNotOverwrittenWhileTheirFileCannotBeRead()
    {
        var search = _app.Get<ILuceneSearchService>();
        var (first, second) = (search.FindByJudgementId("101")!, search.FindByJudgementId("102")!);
        // Each service is created with ActivatorUtilities, so it gets its own instance.
        var saved = ActivatorUtilities.CreateInstance<BookmarkService>(_app.Services);
        // The first judgement is bookmarked first, whatever state earlier runs left behind.
        if (!saved.IsBookmarked(first)) Assert.True(saved.Toggle(first));

        var bookmarks = ActivatorUtilities.CreateInstance<BookmarkService>(_app.Services);
        // FileShare.None holds an exclusive lock, so the service cannot read the bookmark file
        // while this block runs.
        using (new FileStream(Path.Combine(AppConstants.DatabaseDirectory, "bookmarked-judgements.txt"), FileMode.Open, FileAccess.ReadWrite, FileShare.None))
        {
            Assert.False(bookmarks.IsBookmarked(first));
            // While the file cannot be read, Toggle is expected to throw and not write a list that
            // would lose the saved bookmark.
            Assert.Throws<IOException>(() => bookmarks.Toggle(second));
        }

        // Once the lock is released, the saved bookmark is still there and the failed toggle has
        // added nothing.
        Assert.True(bookmarks.IsBookmarked(first));
        Assert.False(bookmarks.IsBookmarked(second));
    }

    [Fact]
    public void RtfStoreReadsAJudgementFromTheServer()
    {
        var rtf = _app.Get<IJudgementRtfStore>().GetRtf("101");

        Assert.StartsWith("{\\rtf", rtf);
        Assert.Contains("Ramesh Patil", rtf);

        // "10.1" is no whole number, so it is not read as judgement 101 where "." groups digits.
        var culture = Thread.CurrentThread.CurrentCulture;
        // The thread culture is restored in finally, so later code running on this thread keeps
        // its culture.
        Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
        try { Assert.Null(_app.Get<IJudgementRtfStore>().GetRtf("10.1")); }
        finally { Thread.CurrentThread.CurrentCulture = culture; }
    }
}
