/*
 * Entry for the log's start line, carrying the system info, which may be null.
 */
namespace Oblatix.ManicTime.ServerWizard.Infrastructure.Logging.LogEntries
{
    public class StartLogEntry
    {
        public SystemInfo? SystemInfo { get; }

        public StartLogEntry(SystemInfo? systemInfo)
        {
            SystemInfo = systemInfo;
        }
    }
}
