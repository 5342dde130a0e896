/*
 * Fills SystemInfo with the caller's application details plus the OS, framework, current culture,
 * processor count and bitness, all read once in the constructor, so later culture changes are not
 * reflected.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Oblatix.ManicTime.ServerWizard.Infrastructure.Logging.LogEntries
{
    public class WindowsSystemInfo : SystemInfo
    {
        public WindowsSystemInfo(string? applicationName, string? applicationEdition, Version applicationVersion)
        {
            ApplicationName = applicationName;
            ApplicationEdition = applicationEdition;
            ApplicationVersion = applicationVersion;
            OperatingSystem = RuntimeInformation.OSDescription;
            Framework = RuntimeInformation.FrameworkDescription;
            Culture = CultureInfo.CurrentCulture.Name;
            ProcessorCount = Environment.ProcessorCount;
            Is64BitProcess = Environment.Is64BitProcess;
        }
    }
}
