/*
 * Log entry that carries one plain text message, stored as given.
 */
namespace Oblatix.ManicTime.ServerWizard.Infrastructure.Logging.LogEntries
{
    public class TextLogEntry
    {
        public string Text { get; }

        public TextLogEntry(string text)
        {
            Text = text;
        }
    }
}
