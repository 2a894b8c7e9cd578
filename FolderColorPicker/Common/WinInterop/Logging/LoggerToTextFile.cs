using System;
using System.IO;
using System.Text;
using Common.Core.Logging;

namespace Common.WinInterop.Logging
{
    /// <summary>
    /// Appends time-stamped lines to one text file, which Open creates.
    /// </summary>
    public sealed class LoggerToTextFile : ILogger
    {
        private readonly string path;

        private StreamWriter writer;

        public LoggerToTextFile(string path)
        {
            this.path = path;
        }

        public void Open()
        {
            // ReadWrite sharing lets other processes open the log while it is in use. AutoFlush
            // puts each line on disk at once.
            writer = new StreamWriter(new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite), Encoding.UTF8) { AutoFlush = true };
        }

        public void Log(string message)
        {
            // The lock serialises concurrent callers. Lines logged before Open are dropped.
            lock (path)
            {
                if (writer != null)
                    writer.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} {1}", DateTime.Now, message);
            }
        }
    }
}
