/*
 * Declares Registration lookup and existence checks by machine id or by email, insert returning an
 * int, update, and a parameterless DeleteAll.
 */
using Talromex.Models;

namespace Talromex.Repositories
{
    public interface IRegistrationRepository
    {
        Registration GetByMachineId(string machineId);

        Registration GetByEmail(string email);

        bool ExistsByMachineId(string machineId);

        bool ExistsByEmail(string email);

        int Insert(Registration registration);

        void Update(Registration registration);

        void DeleteAll();
    }
}
