using System;
using System.IO;

namespace Common.WinInterop.Helpers
{
    public static class CrashFiles
    {
        /// <summary>
        /// Writes a new crash report file holding the message and the time into the folder.
        /// Returns its path, or null when it could not be written.
        /// </summary>
        public static string CreateCrashReportFile(string folder, string message)
        {
            try
            {
                string path = Path.Combine(folder, $"crash_{DateTime.Now:yyyyMMdd_HHmmss_fff}.txt");
                File.WriteAllText(path, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss}{Environment.NewLine}{message}{Environment.NewLine}");
                return path;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
