using System;

namespace Oblatix.ManicTime.ServerWizard.Infrastructure.Logging.LogEntries
{
    /// <summary>
    /// An exception as the log writes it, with its inner exceptions nested the same way.
    /// </summary>
    public class ExceptionLogEntry
    {
        public string Type { get; private set; }
        public string Message { get; private set; }
        public string? StackTrace { get; private set; }
        public ExceptionLogEntry? InnerException { get; private set; }

        public static ExceptionLogEntry Create(Exception ex)
        {
            return new ExceptionLogEntry
            {
                Type = ex.GetType().FullName,
                Message = ex.Message,
                StackTrace = ex.StackTrace,
                InnerException = ex.InnerException == null ? null : Create(ex.InnerException)
            };
        }
    }
}
