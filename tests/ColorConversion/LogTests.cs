using System;
using System.IO;
using System.Linq;
using ColorConversion;
using Common.WinInterop.Logging;
using Xunit;

namespace Tests.ColorConversion
{
    public class LogTests
    {
        [Fact]
        public void NextLogIsNumberedAboveTheLastAndOldLogsArePruned()
        {
            var directory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "logs" + Guid.NewGuid().ToString("N")));
            try
            {
                foreach (var name in new[] { "log3.log", "log6.log", "log9.log", "notes.txt" })
                    File.WriteAllText(Path.Combine(directory.FullName, name), "x");

                // Only logN.log names count, so notes.txt is ignored; the call also prunes the
                // oldest, leaving the two highest numbers.
                var last = ColorizerProgram.GetLastLogNumber(directory);
                Assert.Equal(9, last);
                Assert.Equal(new[] { "log6.log", "log9.log", "notes.txt" }, Directory.GetFiles(directory.FullName).Select(Path.GetFileName).OrderBy(name => name));

                // The next log takes the last number plus one, here 10.
                var logger = new LoggerToTextFile(Path.Combine(directory.FullName, string.Format("log{0}.log", last + 1)));
                logger.Open();
                logger.Log("started");
                Assert.EndsWith(" started", File.ReadAllText(Path.Combine(directory.FullName, "log10.log")).TrimEnd());
            }
            finally
            {
                directory.Delete(true);
            }
        }
    }
}
