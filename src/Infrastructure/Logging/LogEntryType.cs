namespace Oblatix.ManicTime.ServerWizard.Infrastructure.Logging
{
    /// <summary>
    /// Ordered from most to least severe; ApplicationLog skips levels greater than its
    /// LoggingLevel.
    /// </summary>
    public enum LogEntryType
    {
        Error,
        Info,
        Debug
    }
}
