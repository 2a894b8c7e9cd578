/*
 * Lists files for three decoded name prefixes and one extension filter, by default in the common
 * application data folder.
 */
using System;
using System.IO;
using Alvario.Modules.Logging.Interfaces;
using Alvario.Modules.Logging.Result;

namespace Alvario.Modules.Logging.ProgrammLogs
{
    public class ScffmLogsManager : LogsManagerBase, ILogManager
    {
        public LogsResult GetLogFiles(string strPathToLog, int maxSize = 26214400)
        {
            // The default cap of 26214400 bytes (25 MiB) covers all three prefix groups together.
            // The groups come back in the order the prefixes are listed.
            return GetLogFiles(strPathToLog, new [] { EmbeddedAssemblies.StringDecoder.DecodeString(677), EmbeddedAssemblies.StringDecoder.DecodeString(696), EmbeddedAssemblies.StringDecoder.DecodeString(739) }, new[] { EmbeddedAssemblies.StringDecoder.DecodeString(638) },
                SearchOption.TopDirectoryOnly, maxSize);
        }

        public string GetLogPath(string path = "")
        {
            return !string.IsNullOrWhiteSpace(path)
                ? path : string.Concat(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), EmbeddedAssemblies.StringDecoder.DecodeString(369));
        }
    }
}
