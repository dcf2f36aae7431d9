/*
 * Declares a pending update count and three index updates, for cases, citations and acts. Each
 * takes an IndexProgress reporter and a CancellationToken and returns an int.
 */
using System;
using System.Threading;

namespace Talromex.Services
{
    public interface ILuceneIndexService
    {
        int GetPendingUpdateCount();

        int UpdateCaseIndexFromMySql(IProgress<IndexProgress> progress, CancellationToken cancellationToken);

        int UpdateCitationIndexFromMySql(IProgress<IndexProgress> progress, CancellationToken cancellationToken);

        int UpdateActsIndexFromMySql(IProgress<IndexProgress> progress, CancellationToken cancellationToken);
    }
}
