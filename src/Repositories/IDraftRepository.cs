/*
 * Declares listing, inserting with an int result, updating and deleting by id for DraftItem
 * records.
 */
using System.Collections.Generic;
using Talromex.Models;

namespace Talromex.Repositories
{
    public interface IDraftRepository
    {
        IReadOnlyList<DraftItem> GetAll();

        int Insert(DraftItem item);

        void Update(DraftItem item);

        void Delete(int draftId);
    }
}
