/*
 * Declares bookmark handling for SearchHit results: id lookup, bookmark check, toggle returning a
 * bool, listing, removal by id, clearing, and export or import by file path, with import returning
 * an int.
 */
using System.Collections.Generic;
using Talromex.Models;

namespace Talromex.Services
{
    public interface IBookmarkService
    {
        string GetJudgementId(SearchHit hit);

        bool IsBookmarked(SearchHit hit);

        bool Toggle(SearchHit hit);

        IReadOnlyList<BookmarkedJudgment> GetAll();

        void Remove(string judgementId);

        void Clear();

        void Export(string filePath);

        int Import(string filePath);
    }
}
