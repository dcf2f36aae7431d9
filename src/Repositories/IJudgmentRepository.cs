/*
 * Declares DashboardStats retrieval, recent Judgment records (ten by default) and term search
 * (fifty results by default).
 */
using System.Collections.Generic;
using Talromex.Models;

namespace Talromex.Repositories
{
    public interface IJudgmentRepository
    {
        DashboardStats GetStats();

        IReadOnlyList<Judgment> GetRecent(int count = 10);

        IReadOnlyList<Judgment> Search(string term, int maxResults = 50);
    }
}
