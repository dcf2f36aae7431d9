/*
 * Declares a UTC time read with an optional floor, and a rollback check that also outputs the time
 * it settled on.
 */
using System;

namespace Talromex.Services
{
    public interface IClockGuard
    {
        DateTime GetTrustedUtcNow(DateTime? floorUtc = null);

        bool DetectRollback(out DateTime trustedUtcNow, DateTime? floorUtc = null);
    }
}
