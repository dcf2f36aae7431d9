/*
 * One hit holds a score plus string and binary stored fields keyed by name. A result page wraps
 * the hits with a total count and the elapsed time. Looking up a missing field returns an empty
 * string for text and null for bytes instead of throwing.
 */
using System;
using System.Collections.Generic;

namespace Talromex.Models
{
    /// <summary>A single document result returned from Lucene.</summary>
    public sealed class SearchHit
    {
        public float Score { get; set; }
        public IReadOnlyDictionary<string, string> Fields { get; init; } = new Dictionary<string, string>();
        public IReadOnlyDictionary<string, byte[]> BinaryFields { get; init; } = new Dictionary<string, byte[]>();

        public string Get(string field) =>
            Fields.TryGetValue(field, out var v) ? v : string.Empty;

        public byte[] GetBytes(string field) =>
            BinaryFields.TryGetValue(field, out var b) ? b : null;
    }

    /// <summary>Result page returned from the search service.</summary>
    public sealed class SearchResult
    {
        public int TotalHits { get; set; }
        public long ElapsedMilliseconds { get; set; }
        public IReadOnlyList<SearchHit> Hits { get; set; } = Array.Empty<SearchHit>();
    }
}
