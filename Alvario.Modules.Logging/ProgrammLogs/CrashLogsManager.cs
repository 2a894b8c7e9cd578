/*
 * Lists files matching one decoded prefix and extension filter, either in the given folder or, by
 * default, in the process's current working directory.
 */
using System.IO;
using Alvario.Modules.Logging.Interfaces;
using Alvario.Modules.Logging.Result;

namespace Alvario.Modules.Logging.ProgrammLogs
{
    public class CrashLogsManager : LogsManagerBase, ILogManager
    {
        public LogsResult GetLogFiles(string strPathToLog, int maxSize = 26214400)
        {
            return GetLogFiles(strPathToLog, new [] { EmbeddedAssemblies.StringDecoder.DecodeString(666) }, new[] { EmbeddedAssemblies.StringDecoder.DecodeString(638) },
                SearchOption.TopDirectoryOnly, maxSize);
        }

        public string GetLogPath(string path = "")
        {
            // The default depends on where the process was started, not on where the assembly
            // lives.
            return !string.IsNullOrWhiteSpace(path)
                ? path : Directory.GetCurrentDirectory();
        }
    }
}
