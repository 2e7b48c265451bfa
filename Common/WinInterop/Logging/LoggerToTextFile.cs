using System;
using System.IO;
using Common.Core.Logging;

namespace Common.WinInterop.Logging
{
    /// <summary>
    /// Appends each log line, with its time, to a text file. Nothing is written before Open.
    /// </summary>
    public class LoggerToTextFile : ILogger
    {
        private readonly string path;
        private StreamWriter writer;

        public LoggerToTextFile(string path)
        {
            this.path = path;
        }

        public void Open()
        {
            var stream = new FileStream(this.path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
            this.writer = new StreamWriter(stream) { AutoFlush = true };
        }

        public void Log(string message)
        {
            lock (this)
            {
                this.writer?.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {message}");
            }
        }
    }
}
