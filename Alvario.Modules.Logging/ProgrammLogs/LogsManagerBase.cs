/*
 * Selects files in one folder by extension filter and name prefix, newest first, and caps the list
 * by total size.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Alvario.Modules.Logging.Result;

namespace Alvario.Modules.Logging.ProgrammLogs
{
	public class LogsManagerBase
	{
		protected LogsResult GetLogFiles(string strPathToLog, string[] strArrayPattern, string[] strArrayExtension, SearchOption searchOption, int maxSize)
		{
			// Result stays false, with an empty list, when the folder does not exist.
			var logsResult = new LogsResult(false, new List<FileInfo>());

			var dirInfo = new DirectoryInfo(strPathToLog);
			if (dirInfo.Exists)
			{
				var logFiles = strArrayExtension.SelectMany(filter => dirInfo.GetFiles(filter, searchOption)).ToList();
				// Groups follow the prefix order and each group is sorted newest first. A file
				// matching two prefixes appears in both groups.
				logFiles = strArrayPattern.SelectMany(pattern => logFiles.Where(file => file.Name.StartsWith(pattern, StringComparison.OrdinalIgnoreCase)).OrderByDescending(file => file.CreationTime)).ToList();

				long totalSize = 0;
				// The running total also counts skipped files, yet the first file is always kept.
				// With maxSize 100, sizes 60, 50 and 10 give totals of 60 (kept), 110 and 120
				// (both skipped).
				logFiles.ForEach(fileInfo =>
				{
					totalSize += fileInfo.Length;
					if (totalSize > maxSize && logsResult.OutLogs.Count > 0)
					{
						return;
					}

					logsResult.OutLogs.Add(fileInfo);
				});

				logsResult.Result = true;
			}

			return logsResult;
		}
	}
}
