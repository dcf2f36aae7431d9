/*
 * Declares listing, inserting with an int result, updating and deleting by id for NoticeItem
 * records.
 */
using System.Collections.Generic;
using Talromex.Models;

namespace Talromex.Repositories
{
    public interface INoticeRepository
    {
        IReadOnlyList<NoticeItem> GetAll();

        int Insert(NoticeItem item);

        void Update(NoticeItem item);

        void Delete(int noticeId);
    }
}
