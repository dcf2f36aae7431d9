/*
 * Declares reading a nullable demo start time and recording one, both keyed by machine id.
 */
using System;

namespace Talromex.Services
{
    public interface IDemoLedger
    {
        DateTime? GetDemoStart(string machineId);

        void RecordDemoStart(string machineId, DateTime utc);
    }
}
