/*
 * Declares citation lookup by journal, year, volume and page strings with a maxResults cap of 300
 * by default, plus recent records, journal suggestions, an index-present flag and reader release.
 */
using System.Collections.Generic;
using Talromex.Models;

namespace Talromex.Services
{
    public interface ICitationSearchService
    {
        bool IndexExists { get; }

        IReadOnlyList<CitationRecord> Search(
            string journal,
            string year,
            string volume,
            string page,
            int maxResults = 300);

        IReadOnlyList<CitationRecord> GetRecent(int count = 200);

        IReadOnlyList<string> GetJournalSuggestions();

        void ReleaseReader();
    }
}
