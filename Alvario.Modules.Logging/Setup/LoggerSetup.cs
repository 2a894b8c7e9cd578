/*
 * Configures the log4net root repository for one named logger. A trace appender and a size-rolling
 * file appender go on the root, and the file appender is also attached to the named logger. Old
 * files of that logger are then pruned. Logger names, the folder suffix, file name parts and the
 * layout pattern all come from the decoded string blob.
 */
using System;
using System.IO;
using System.Linq;
using log4net;
using log4net.Appender;
using log4net.Layout;
using log4net.Repository;
using log4net.Repository.Hierarchy;

namespace Alvario.Modules.Logging.Setup
{
	public class LoggerSetup
	{
		public static readonly string CmpcLogger = EmbeddedAssemblies.StringDecoder.DecodeString(590);
		public static readonly string RsLogger = EmbeddedAssemblies.StringDecoder.DecodeString(599);
		public static readonly string ScffmLogger = EmbeddedAssemblies.StringDecoder.DecodeString(604);
		public static readonly string UmLogger = EmbeddedAssemblies.StringDecoder.DecodeString(615);
		public static readonly string WsLogger = EmbeddedAssemblies.StringDecoder.DecodeString(620);

		public static void CleanupLogs(string loggerName)
		{
			// The cap for this logger's files together is 50*1024*1024 = 52428800 bytes.
			CleanupLogs(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + EmbeddedAssemblies.StringDecoder.DecodeString(369), $"{EmbeddedAssemblies.StringDecoder.DecodeString(424)}{loggerName}{EmbeddedAssemblies.StringDecoder.DecodeString(431)}", 50*1024*1024);
		}

		public static void Setup(string loggerName)
		{
			var repository = (Hierarchy)LogManager.GetRepository();

			var traceAppender = new TraceAppender();
			var layout = new PatternLayout { ConversionPattern = EmbeddedAssemblies.StringDecoder.DecodeString(434) };
			layout.ActivateOptions();
			traceAppender.Layout = layout;
			traceAppender.ActivateOptions();
			repository.Root.AddAppender(traceAppender);


			var commonPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + EmbeddedAssemblies.StringDecoder.DecodeString(369);
			// A UTC timestamp in the file name gives each Setup run its own file.
			var logTime = DateTime.UtcNow.ToString(EmbeddedAssemblies.StringDecoder.DecodeString(537));

			// Rolls by size and keeps up to 4 backups.
			var fileAppender = new RollingFileAppender
			{
				Name = loggerName,
				Layout = layout,
				AppendToFile = true,
				RollingStyle = RollingFileAppender.RollingMode.Size,
				MaxSizeRollBackups = 4,
				MaximumFileSize = EmbeddedAssemblies.StringDecoder.DecodeString(572),
				StaticLogFileName = true,
				File = $"{commonPath}{EmbeddedAssemblies.StringDecoder.DecodeString(424)}{loggerName}{EmbeddedAssemblies.StringDecoder.DecodeString(431)}{logTime}{EmbeddedAssemblies.StringDecoder.DecodeString(581)}",
				LockingModel = new MinimalLockDeleteEmpty()
			};
			fileAppender.ActivateOptions();
			repository.Root.AddAppender(fileAppender);


			var logger = (Logger)LogManager.GetLogger(loggerName).Logger;
			// With additivity off, this logger's events skip the root appenders, so they reach
			// only the file appender added next and not the trace appender.
			logger.Additivity = false;

			logger.AddAppender(fileAppender);
			repository.Root.Level = log4net.Core.Level.All;
			repository.Configured = true;

			CleanupLogs(loggerName);
		}

		/// <summary>
		/// Keeps the newest prefixed files within maxSize and deletes files of 500 bytes or less
		/// regardless. With 50 MiB, newest-first sizes of 30, 15 and 10 MiB give totals of 30, 45
		/// and 55, so only the 10 MiB file is deleted.
		/// </summary>
		private static void CleanupLogs(string logFolderPath, string fileNamePrefix, long maxSize)
		{
			 var dirInfo = new DirectoryInfo(logFolderPath);

			// GetFiles is outside the try blocks, so a missing folder throws to the caller.
			var logFiles = dirInfo.GetFiles().Where(file => file.Name.StartsWith(fileNamePrefix)).OrderByDescending(file => file.CreationTime).ToList();
			long size = 0;
			foreach (var fileInfo in logFiles)
			{
				try
				{
					if (fileInfo.Length <= 500)
					{
						fileInfo.Refresh();
						fileInfo.Delete();
					}
				}
				catch
				{
				}


				size += fileInfo.Length;

				if (size <= maxSize) continue;
				try
				{
					fileInfo.Refresh();
					fileInfo.Delete();
				}
				catch
				{
				}
			}
		}
	}
}
