/*
 * Contract for recording search hits, reading back a given number of recent entries, and clearing
 * them.
 */
using System.Collections.Generic;
using Talromex.Models;

namespace Talromex.Services
{
    public interface IRecentJudgmentService
    {
        void Record(SearchHit hit);

        IReadOnlyList<RecentJudgment> GetRecent(int count);

        void Clear();
    }
}
