/*
 * Process-wide static holder for the machine id and current registration.
 */
using Talromex.Models;

namespace Talromex.Services;

public static class ApplicationSession
{
    public static string? MachineId { get; set; }
    public static Registration? CurrentRegistration { get; set; }
}
