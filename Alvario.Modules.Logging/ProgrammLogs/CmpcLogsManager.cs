/*
 * Finds log files by one decoded name prefix and one extension filter, using the shared
 * LogsManagerBase search, by default in the common application data folder.
 */
using System;
using System.IO;
using Alvario.Modules.Logging.Interfaces;
using Alvario.Modules.Logging.Result;

namespace Alvario.Modules.Logging.ProgrammLogs
{
	public class CmpcLogsManager : LogsManagerBase, ILogManager
	{
		public LogsResult GetLogFiles(string strPathToLog, int maxSize = 26214400)
		{
			return GetLogFiles(strPathToLog, new[] { EmbeddedAssemblies.StringDecoder.DecodeString(649) }, new[] { EmbeddedAssemblies.StringDecoder.DecodeString(638) },
				SearchOption.TopDirectoryOnly, maxSize);
		}

		public string GetLogPath(string path = "")
		{
			// A null or blank path selects the default, and string.Concat adds no separator
			// between the folder and the suffix.
			return !string.IsNullOrWhiteSpace(path)
				? path
				: string.Concat(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), EmbeddedAssemblies.StringDecoder.DecodeString(369));
		}
	}
}
