/*
 * Entry for the log's stop line, recording only the application's name and version strings.
 */
namespace Oblatix.ManicTime.ServerWizard.Infrastructure.Logging.LogEntries
{
    public class StopLogEntry
    {
        public string Name { get; }
        public string Version { get; }

        public StopLogEntry(string name, string version)
        {
            Name = name;
            Version = version;
        }
    }
}
