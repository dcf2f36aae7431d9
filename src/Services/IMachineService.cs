/*
 * Supplies the machine identifier that registration and licence lookups are keyed by.
 */
namespace Talromex.Services
{
    public interface IMachineService
    {
        string GetMachineId();
    }
}
