using Talromex.Services;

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
        Assert.Empty(_app.Get<ILuceneSearchService>().FreeTextSearch("the of and").Hits);
    }

    [Fact]
    public void CitationSearchFindsByJournalAndYear()
    {
        var found = _app.Get<ICitationSearchService>().Search("MH L J", "2019", "", "");

        var citation = Assert.Single(found);
        Assert.Equal("102", citation.JudgementId);
        Assert.Equal("2019 4 MH L J 78", citation.Reference);
    }

    [Fact]
    public void RtfStoreReadsAJudgementFromTheServer()
    {
        var rtf = _app.Get<IJudgementRtfStore>().GetRtf("101");

        Assert.StartsWith("{\\rtf", rtf);
        Assert.Contains("Ramesh Patil", rtf);
    }
}
