/*
 * Declares CaseItem reads, all or by client id, plus insert, update and delete by id, and two
 * Exists checks on a case number, one taking a case id to leave out.
 */
using System.Collections.Generic;
using Talromex.Models;

namespace Talromex.Repositories
{
    public interface ICaseRepository
    {
        IReadOnlyList<CaseItem> GetAll();

        IReadOnlyList<CaseItem> GetByClientId(int clientId);

        void Insert(CaseItem item);

        void Update(CaseItem item);

        void Delete(int caseId);

        bool Exists(string caseNumber);

        bool Exists(string caseNumber, int excludeCaseId);
    }
}
