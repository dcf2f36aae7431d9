/*
 * Declares an index-present flag, act title suggestions as strings, and a call that releases the
 * reader.
 */
using System.Collections.Generic;
using Lucene.Net.Analysis;

namespace Talromex.Services
{
    public interface IActIndexService
    {
        bool IndexExists { get; }

        IReadOnlyList<string> GetActTitleSuggestions();

        void ReleaseReader();
    }
}
