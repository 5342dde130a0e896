using System;

namespace Oblatix.ManicTime.ServerWizard.Infrastructure.Logging.LogEntries
{
    /// <summary>
    /// What the start line records about the machine and the program; Current is set once at
    /// start-up.
    /// </summary>
    public abstract class SystemInfo
    {
        public static SystemInfo? Current { get; set; }

        public string? ApplicationName { get; protected set; }
        public string? ApplicationEdition { get; protected set; }
        public Version? ApplicationVersion { get; protected set; }
        public string? OperatingSystem { get; protected set; }
        public string? Framework { get; protected set; }
        public string? Culture { get; protected set; }
        public int ProcessorCount { get; protected set; }
        public bool Is64BitProcess { get; protected set; }
    }
}
