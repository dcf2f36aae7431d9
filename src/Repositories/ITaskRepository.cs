/*
 * Declares listing, inserting with an int result, updating and deleting by id for TaskItem
 * records.
 */
using System.Collections.Generic;
using Talromex.Models;

namespace Talromex.Repositories
{
    public interface ITaskRepository
    {
        IReadOnlyList<TaskItem> GetAll();

        int Insert(TaskItem item);

        void Update(TaskItem item);

        void Delete(int taskId);
    }
}
