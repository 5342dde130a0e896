/*
 * Holds an entry type and its entry text, both set once by the constructor and exposed as
 * read-only properties.
 */
using System.Collections.Concurrent;
using Oblatix.ManicTime.ServerWizard.Infrastructure;
using Newtonsoft.Json;

namespace Oblatix.ManicTime.ServerWizard.ServerWizard.AuthenticationSetup
{
    public class SerializedConsoleWriterOutput
    {
        public string EntryType { get; }
        public string Entry { get; }

        public SerializedConsoleWriterOutput(string entryType, string entry)
        {
            EntryType = entryType;
            Entry = entry;
        }
    }
}
