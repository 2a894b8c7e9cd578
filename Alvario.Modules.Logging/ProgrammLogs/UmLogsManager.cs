/*
 * Lists files matching one decoded prefix and extension filter, by default in the same folder the
 * Cmpc and Scffm managers use.
 */
using System;
using System.IO;
using Alvario.Modules.Logging.Interfaces;
using Alvario.Modules.Logging.Result;

namespace Alvario.Modules.Logging.ProgrammLogs
{
    public class UmLogsManager : LogsManagerBase, ILogManager
    {
        public LogsResult GetLogFiles(string strPathToLog, int maxSize = 26214400)
        {
            return GetLogFiles(strPathToLog, new [] { EmbeddedAssemblies.StringDecoder.DecodeString(625) }, new[] { EmbeddedAssemblies.StringDecoder.DecodeString(638) },
                SearchOption.TopDirectoryOnly, maxSize);
        }

        public string GetLogPath(string path = "")
        {
            // string.Concat joins the folder and suffix without adding a separator.
            return !string.IsNullOrWhiteSpace(path)
                ? path : string.Concat(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),EmbeddedAssemblies.StringDecoder.DecodeString(369));
        }
    }
}
