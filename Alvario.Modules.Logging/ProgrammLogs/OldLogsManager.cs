/*
 * Lists files matching one decoded prefix and extension filter, by default in a decoded subfolder
 * of the current working directory.
 */
using System.IO;
using Alvario.Modules.Logging.Interfaces;
using Alvario.Modules.Logging.Result;

namespace Alvario.Modules.Logging.ProgrammLogs
{
    public class OldLogsManager : LogsManagerBase, ILogManager
    {
        public LogsResult GetLogFiles(string strPathToLog, int maxSize = 26214400)
        {
            return GetLogFiles(strPathToLog, new[] { EmbeddedAssemblies.StringDecoder.DecodeString(424) }, new[] { EmbeddedAssemblies.StringDecoder.DecodeString(638) },
                SearchOption.TopDirectoryOnly, maxSize);
        }

        public string GetLogPath(string path = "")
        {
            // Path.Combine inserts the separator, and a null or blank path selects this default.
            return !string.IsNullOrWhiteSpace(path)
                ? path : Path.Combine(Directory.GetCurrentDirectory(), EmbeddedAssemblies.StringDecoder.DecodeString(35));
        }
    }
}
