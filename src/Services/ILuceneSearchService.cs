/*
 * Declares search over an index returning SearchHit data: free text with an optional field list,
 * advanced criteria, latest hits by default order or by case date, and lookup by judgement id. It
 * also covers spelling and prefix suggestions, an index-present flag, reader release and a
 * nullable latest case modified date.
 */
using System;
using System.Collections.Generic;
using Talromex.Models;

namespace Talromex.Services
{
    public interface ILuceneSearchService
    {
        bool IndexExists { get; }

        SearchResult FreeTextSearch(string query, int maxResults = 100, IReadOnlyList<string> fields = null);

        SearchResult AdvancedSearch(AdvancedSearchCriteria criteria, int maxResults = 200);

        IReadOnlyList<SearchHit> GetLatest(int count = 5);

        IReadOnlyList<SearchHit> GetLatestByCaseDate(int count = 20);

        SearchHit FindByJudgementId(string judgementId);

        string SuggestCorrection(string query);

        IReadOnlyList<string> GetPrefixSuggestions(string query, int maxResults = 10);

        void ReleaseReader();

        DateTime? GetMaxCaseModifiedDate();
    }
}
