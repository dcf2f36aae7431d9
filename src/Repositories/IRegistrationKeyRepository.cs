/*
 * Declares an availability check and a RegistrationKeyRecord lookup, both keyed by machine id.
 */
using Talromex.Models;

namespace Talromex.Repositories
{
    public interface IRegistrationKeyRepository
    {
        bool IsUserAvailable(string machineId);

        RegistrationKeyRecord GetByMachineId(string machineId);
    }
}
