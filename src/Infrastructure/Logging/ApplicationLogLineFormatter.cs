/*
 * Formats one log line from seven tab-separated fields: local time to the millisecond in invariant
 * culture, the first letter of the level name, process id, managed thread id, the error hash
 * (empty except for errors), the entry type name and the JSON entry.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace Oblatix.ManicTime.ServerWizard.Infrastructure.Logging
{
    public static class ApplicationLogLineFormatter
    {
        /// <summary>
        /// The process id is read once when the type initializes and reused for every line.
        /// </summary>
        private static readonly int _currentProcessId = Process.GetCurrentProcess().Id;

        /// <summary>
        /// Removing "LogEntry" shortens type names in the line. For example, "ExceptionLogEntry" is
        /// written as "Exception".
        /// </summary>
        public static string FormatLine(LogEntryType level, string hash, string entryType, string entry)
        {
            // Date{Tab}LogLevelFirstLetter{Tab}ProcessId{Tab}ThreadId{Tab}Hash{Tab}EntryType{Tab}JsonEntry
            return "{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}".WithArgs(
                FormatTime(DateTime.Now),
                level.ToString().First(),
                _currentProcessId,
                Thread.CurrentThread.ManagedThreadId,
                hash,
                entryType.Replace("LogEntry", string.Empty),
                entry);
        }

        private static string FormatTime(DateTime time)
        {
            return time.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }
    }
}
