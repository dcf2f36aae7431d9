/*
 * Persists a single timestamp in a text file: Write stores it as a round-trip string, and Read
 * parses it back, yielding null when the file is absent, blank, unparsable or unreadable.
 */
using System;
using System.Globalization;
using System.IO;

namespace Talromex.Utilities
{
    public static class CaseIndexSyncState
    {
        public static DateTime? Read()
        {
            try
            {
                var path = AppConstants.CaseIndexSyncFilePath;
                if (!File.Exists(path)) return null;
                var text = File.ReadAllText(path).Trim();
                return text.Length == 0 ||
                       !DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var date)
                    ? null
                    : date;
            }
            catch
            {
                return null;
            }
        }

        public static void Write(DateTime modifiedDate)
        {
            Directory.CreateDirectory(AppConstants.DatabaseDirectory);
            // The "o" format keeps the DateTimeKind, which RoundtripKind restores on read.
            File.WriteAllText(AppConstants.CaseIndexSyncFilePath,
                modifiedDate.ToString("o", CultureInfo.InvariantCulture));
        }
    }
}
