/*
 * Writes JSON-serialized log entries as tab-separated lines to a rolling main log file and, for
 * errors, also to a companion ".Errors" file next to it. Every write turns its argument into an
 * entry type and JSON text through JsonSerialize, then goes through Write, which skips entries
 * above LoggingLevel and swallows failures while writing. Errors are keyed by a hash of their
 * JSON. A repeat within ten seconds is dropped, and a later repeat is written with its hash but
 * without its JSON body. A hash is copied to the error file only when the LRU cache does not
 * already hold it. All state is static and shared by the whole process.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace Oblatix.ManicTime.ServerWizard.Infrastructure.Logging
{
    public class ApplicationLog
    {
        /// <summary>
        /// Assigning FilePath here creates both rolling files, so writes work before Initialize is
        /// ever called.
        /// </summary>
        static ApplicationLog()
        {
            FilePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "ManicTime.log");
            LoggingLevel = LogEntryType.Info;
        }

        private static RollingFile _file;
        private static RollingFile _errorFile;

        public static LogEntryType LoggingLevel { get; set; }

        /// <summary>
        /// The setter replaces both rolling files, deriving the error file from the main one. For
        /// example, "dir\app.log" gives "dir\app.Errors.log".
        /// </summary>
        public static string? FilePath
        {
            get => _file.FilePath;
            set
            {
                _file = new RollingFile(value);
                _errorFile = new RollingFile(Path.Combine(Path.GetDirectoryName(value), Path.GetFileNameWithoutExtension(value) + ".Errors" + Path.GetExtension(value)));
            }
        }

        /// <summary>
        /// Holds the names switched on by EnableNamedDebugLog. A name that was never added reads as
        /// false through GetValueOrDefault.
        /// </summary>
        private static readonly ConcurrentDictionary<string, bool> _namedDebugLogs = new();

        public static void Initialize(string fileName, LogEntryType logEntryType)
        {
            FilePath = fileName;
            LoggingLevel = logEntryType;
        }

        /// <summary>
        /// Maps each error hash to the time it was last accepted, for the ten-second throttle. It
        /// is cleared once _entryCounter reaches 1,000.
        /// </summary>
        private static readonly ConcurrentDictionary<string, DateTime> _errors = new();
        /// <summary>
        /// Remembers up to 1,000 hashes already copied to the error file. A hash that has been
        /// evicted is copied again.
        /// </summary>
        private static readonly LruCache<string, bool> _loggedErrors = new(1_000);
        private static int _entryCounter;

        private static readonly TimeSpan MinTimeBetweenErrors = TimeSpan.FromSeconds(10);

        public static void WriteError(Exception ex)
        {
            if (ex == null)
                return;

            WriteError(LogEntries.ExceptionLogEntry.Create(ex));
        }

        [StringFormatMethod("format")]
        public static void WriteError(string format, params object[] args)
        {
            // The cast selects the object overload; without it this call would resolve back to the
            // params overload.
            WriteError((object)format.WithArgs(args));
        }

        [StringFormatMethod("format")]
        public static void WriteInfo(string format, params object[] args)
        {
            WriteInfo((object)format.WithArgs(args));
        }

        [StringFormatMethod("format")]
        public static void WriteDebug(string format, params object[] args)
        {
            WriteDebug((object)format.WithArgs(args));
        }

        public static void WriteError(object value)
        {
            var entry = JsonSerialize(value);
            var jsonEntry = entry.Item2;

            // _entryCounter counts every line Write has written at any level. At 1,000 the
            // throttle map is cleared, so each hash becomes unseen again and its next occurrence
            // is logged with its full JSON.
            if (_entryCounter >= 1_000)
            {
                _entryCounter = 0;
                _errors.Clear();
            }

            var hash = ApplicationLogHashHelper.GetHash(jsonEntry);

            var now = DateTime.UtcNow;
            // writeToEntry is true only for a hash not seen since the last clear. Only in that
            // case is the JSON body appended to the line.
            var writeToEntry = !_errors.TryGetValue(hash, out var lastErrorTime);

            if (!writeToEntry)
            {
                // Duration makes the check independent of the order of the two times. For an error
                // at t, a repeat at t+5 s is dropped (5 < 10); a repeat at t+15 s is written with
                // its hash only.
                if ((lastErrorTime - now).Duration() < MinTimeBetweenErrors)
                    return;
            }

            // The time is refreshed on every accepted repeat, so the ten seconds count from the
            // last accepted occurrence, not the first.
            _errors[hash] = now;

            var writeToErrorLog = !_loggedErrors.ContainsKey(hash);
            _loggedErrors[hash] = true;

            // The hash stays in every error line, so short repeat lines can be matched to the
            // first line that carries the full JSON.
            Write(LogEntryType.Error, hash, entry.Item1, (writeToEntry ? " " + jsonEntry : string.Empty), writeToErrorLog);
        }

        public static void WriteInfo(object value)
        {
            var entry = JsonSerialize(value);
            Write(LogEntryType.Info, string.Empty, entry.Item1, entry.Item2, false);
        }

        public static void WriteDebug(object value)
        {
            var entry = JsonSerialize(value);
            Write(LogEntryType.Debug, string.Empty, entry.Item1, entry.Item2, false);
        }

        public static void WriteNamedDebug(string name, string format, params object[] args)
        {
            // The name is prefixed to the format before formatting. The line still passes the
            // Debug level check in Write.
            if (_namedDebugLogs.GetValueOrDefault(name))
                WriteFormat(LogEntryType.Debug, $"{name}: {format}", args);
        }

        public static void EnableNamedDebugLog(string name)
        {
            _namedDebugLogs.AddOrUpdate(name, true, (_, _) => true);
            WriteDebug("Named debug log enabled: {0}", name);
        }

        public static void DisableNamedDebugLog(string name)
        {
            _namedDebugLogs.AddOrUpdate(name, _ => false, (_, _) => false);
            WriteDebug("Named debug log disabled: {0}", name);
        }

        /// <summary>
        /// Strings are wrapped in a TextLogEntry, so every line holds a JSON object and has an
        /// entry type name to report.
        /// </summary>
        private static Tuple<Type, string> JsonSerialize(object o)
        {
            if (o is string text)
                o = new LogEntries.TextLogEntry(text);

            return new Tuple<Type, string>(o.GetType(), JsonConvert.SerializeObject(o, JsonSettings.Default));
        }

        public static void WriteStartupInfo()
        {
            WriteInfo(new LogEntries.StartLogEntry(LogEntries.SystemInfo.Current));
        }

        public static void WriteShutdownInfo()
        {
            // A failure while reading the entry assembly's name or version is logged as an error
            // instead of being thrown.
            try
            {
                var assemblyName = Assembly.GetEntryAssembly().GetName();
                WriteInfo(new LogEntries.StopLogEntry(assemblyName.Name, assemblyName.Version.ToString()));
            }
            catch (Exception ex)
            {
                WriteError(ex);
            }
        }

        [StringFormatMethod("format")]
        private static void WriteFormat(LogEntryType level, string format, params object[] args)
        {
            var entry = JsonSerialize(format.WithArgs(args));
            Write(level, string.Empty, entry.Item1, entry.Item2, false);
        }

        private static void Write(LogEntryType level, string hash, Type entryType, string entry, bool writeToErrorLog)
        {
            // Relies on the numeric order of LogEntryType: any level that compares greater than
            // LoggingLevel is skipped.
            if (level > LoggingLevel)
                return;

            // Any exception from formatting or writing stops here. If the main write fails,
            // neither the counter nor the error-file copy happens.
            try
            {
                string line = ApplicationLogLineFormatter.FormatLine(level, hash, entryType.Name, entry);
                _file.WriteLine(line);

                _entryCounter++;

                if (writeToErrorLog)
                    _errorFile.WriteLine(line);
            }
            catch (Exception)
            {
            }
        }
    }
}
