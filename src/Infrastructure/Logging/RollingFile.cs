using System;
using System.IO;

namespace Oblatix.ManicTime.ServerWizard.Infrastructure.Logging
{
    /// <summary>
    /// Appends lines to one file; once the file is past MaxFileSize it is moved aside as
    /// "name.old.ext" (replacing an earlier one) and a new file is started.
    /// </summary>
    public class RollingFile
    {
        private const long MaxFileSize = 10 * 1024 * 1024;

        private readonly object _lock = new();

        public string FilePath { get; }

        public RollingFile(string filePath)
        {
            FilePath = filePath;
        }

        public void WriteLine(string line)
        {
            lock (_lock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath))!);

                var file = new FileInfo(FilePath);
                if (file.Exists && file.Length > MaxFileSize)
                    File.Move(FilePath, Path.ChangeExtension(FilePath, ".old" + Path.GetExtension(FilePath)), overwrite: true);

                File.AppendAllText(FilePath, line + Environment.NewLine);
            }
        }
    }
}
