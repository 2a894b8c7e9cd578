using System;
using System.IO;
using System.Linq;
using Alvario.Modules.Logging;
using Alvario.Modules.Logging.ProgrammLogs;
using Alvario.Modules.Logging.Result;
using Alvario.Modules.Logging.Setup;
using ICSharpCode.SharpZipLib.Zip;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using Xunit;

namespace Tests.Logging
{
    public class LogFilesTests : IDisposable
    {
        /// <summary>
        /// Each test gets its own temporary folder, removed with its contents in Dispose.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public LogFilesTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        string Write(string name, int size)
        {
            var path = Path.Combine(folder, name);
            File.WriteAllText(path, new string('x', size));
            // The pause gives each file a distinct write time so the newest-first order is stable.
            System.Threading.Thread.Sleep(20);
            return path;
        }

        class CmpcPicker : LogsManagerBase
        {
            /// <summary>
            /// Exposes the protected GetLogFiles for the "Cmpc" prefix and top-level *.log files
            /// only.
            /// </summary>
            public LogsResult Pick(string path, int maxSize) => GetLogFiles(path, new[] { "Cmpc" }, new[] { "*.log" }, SearchOption.TopDirectoryOnly, maxSize);
        }

        class PickedLogs : LogsManager
        {
            readonly LogsResult collected;

            public PickedLogs(LogsResult collected) : base("", 0) { this.collected = collected; }

            /// <summary>
            /// Returning a fixed result makes SaveZipLogs zip exactly these files.
            /// </summary>
            public override LogsResult GetLogFilesAndSaveToTempFolder() => collected;
        }

        [Fact]
        public void TheFileLockDeletesAnEmptyLogAndKeepsAWrittenOne()
        {
            var path = Path.Combine(folder, "Log_Rs.log");
            var appender = new FileAppender { File = path, Layout = new PatternLayout("%message%newline"), LockingModel = new MinimalLockDeleteEmpty() };
            appender.ActivateOptions();
            // With this locking model the file is not created until something is written.
            Assert.False(File.Exists(path));

            appender.DoAppend(new LoggingEvent(GetType(), null, "Rs", Level.Info, "hello", null));
            appender.Close();
            Assert.Equal("hello", File.ReadAllText(path).Trim());
        }

        [Fact]
        public void LogFilesArePickedNewestFirstUnderTheCapAndThePickedOnesZipped()
        {
            var logs = Path.Combine(folder, "Cmpc");
            Directory.CreateDirectory(logs);
            Write("Cmpc/Cmpc_empty.log", 0);
            Write("Cmpc/Cmpc_a.log", 100);
            Write("Cmpc/cmpc_b.log", 200);
            Write("Cmpc/Cmpc_c.log", 300);
            Write("Cmpc/Other.log", 10);
            Write("Cmpc/Cmpc_d.txt", 10);

            Assert.False(new CmpcPicker().Pick(Path.Combine(folder, "missing"), 1000).Result);
            // With a cap of 450, c (300) fits and b would make 500. Picking stops there, so a
            // (100) is left out even though 400 would fit.
            Assert.Equal(new[] { "Cmpc_c.log" }, new CmpcPicker().Pick(logs, 450).OutLogs.Select(f => f.Name));
            var picked = new CmpcPicker().Pick(logs, 1000);
            // The prefix match ignores case (cmpc_b). Other.log and the .txt file are excluded.
            // The total is 600 bytes.
            Assert.Equal(new[] { "Cmpc_c.log", "cmpc_b.log", "Cmpc_a.log", "Cmpc_empty.log" }, picked.OutLogs.Select(f => f.Name));

            var zip = new PickedLogs(picked).SaveZipLogs("logs", Path.Combine(folder, "out"));
            Assert.Equal(Path.Combine(folder, "out", "logs.zip"), zip);
            using (var archive = new ZipFile(zip))
            {
                // The empty log is picked but not archived. Zip order is not relied on, so the
                // names are sorted ordinally.
                Assert.Equal(new[] { "Cmpc/Cmpc_a.log", "Cmpc/Cmpc_c.log", "Cmpc/cmpc_b.log" }, archive.Cast<ZipEntry>().Select(e => e.Name).OrderBy(n => n, StringComparer.Ordinal));
            }
        }

        [Fact]
        public void ALogLockedByItsWriterIsLeftOutAndTheFilesAfterItAreZipped()
        {
            Directory.CreateDirectory(Path.Combine(folder, "Cmpc"));
            var locked = Write("Cmpc/Cmpc_a.log", 100);
            var picked = new LogsResult(true, new[] { locked, Write("Cmpc/Cmpc_b.log", 200) }.Select(p => new FileInfo(p)).ToList());

            // FileShare.None keeps this file unreadable. It is skipped, and the archive must still
            // be valid with the remaining file.
            using (new FileStream(locked, FileMode.Append, FileAccess.Write, FileShare.None))
            {
                var zip = new PickedLogs(picked).SaveZipLogs("logs", Path.Combine(folder, "out"));
                using (var archive = new ZipFile(zip))
                {
                    Assert.True(archive.TestArchive(true));
                    Assert.Equal(new[] { "Cmpc/Cmpc_b.log" }, archive.Cast<ZipEntry>().Select(e => e.Name));
                }
            }
        }
    }
}
