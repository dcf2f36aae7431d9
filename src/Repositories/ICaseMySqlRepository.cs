/*
 * Declares two reads: a nullable latest modified date, and recent CaseLongNote items for a given
 * limit.
 */
using System;
using System.Collections.Generic;
using Talromex.Models;

namespace Talromex.Repositories
{
    public interface ICaseMySqlRepository
    {
        DateTime? GetLatestModifiedDate();
        IReadOnlyList<CaseLongNote> GetRecentLongNotes(int limit);
    }
}
