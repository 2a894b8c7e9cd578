/*
 * Starts the program through a single-instance base class that links instances over WCF. It
 * supplies the program id, the semaphore name, the /restart argument that forces a first instance,
 * and each process's service address. The first instance creates and runs the WPF App. A later
 * instance returns success at once, and arguments arriving from it only make the first instance
 * recheck Explorer integration on its UI thread. A numbered log file is opened per run, older logs
 * are pruned, and unhandled exceptions are logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Threading;
using Common.Core.Logging;
using Common.Core.WCFHelpers;
using Common.WinInterop.Logging;
using Common.WinInterop.SingleInstance;
using ElbeTor.FensaNor.API;
using ElbeTor.FensaNor.UI;
using FolderColorPicker;

namespace ColorConversion
{
    /// <summary>
    /// The single instance entry point of the program.
    /// </summary>
    internal sealed class ColorizerProgram : SingleInstanceProgramBase
    {
        private const string UnhandledExceptionFormat = "An unhandled exception:\n\n{0}\n\n{1}\n\n==================================";

        /// <summary>
        /// WPF needs the STA thread model on the thread that runs the App.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            var program = new ColorizerProgram
            {
                ImplementationUsed = SingleInstanceImplementation.Wcf
            };
            // CreateLogger returns null when the Logs folder can't be used, and that null is
            // assigned as it is.
            program.CurrentLogger = CreateLogger();
            return program.Run(args);
        }

        public override string ProgramId
        {
            get { return "FolderColorizer2"; }
            set { throw new NotSupportedException("Can't set program Id."); }
        }

        public override string OtherProcessesExecutionLockingSemaphoreName
        {
            get { return "FolderColorizer2Semaphore"; }
            set { throw new NotSupportedException("Can't set semaphore name."); }
        }

        public override string ForceFirstInstanceCommandLineArgument
        {
            get { return "/restart"; }
        }

        /// <summary>
        /// InitializeComponent loads App.xaml before Run, which blocks until the app shuts down;
        /// its exit code is returned.
        /// </summary>
        public override int RunFirstInstance(List<string> argsList)
        {
            var app = new FolderColorPicker.App();
            app.InitializeComponent();
            app.DispatcherUnhandledException += OnDispatcherUnhandledException;
            return app.Run();
        }

        /// <summary>
        /// Logs the message and the inner exception's message, if any; Handled is not set here.
        /// </summary>
        private static void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            var innerException = e.Exception.InnerException;
            Logger.Log(string.Format(UnhandledExceptionFormat, e.Exception.Message, innerException == null ? null : innerException.Message));
        }

        public override void OnExternalArgumentsArrived(string[] args)
        {
            // The passed arguments are not used, and the check is queued on the application
            // dispatcher so it runs on the UI thread.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() => ExplorerIntegration.CheckIntegration()));
        }

        /// <summary>
        /// Does no work of its own and exits with the standard success code.
        /// </summary>
        public override int RunSecondInstance(List<string> argsList)
        {
            return GetStandardSuccessExitCode();
        }

        public override WCFUriBase GetSingleInstanceWcfUri(int processId)
        {
            // Each process gets its own address, keyed by its id.
            return SingleInstanceUri.CreateForProcess(processId.ToString());
        }

        /// <summary>
        /// Logs the exception, sets the 256-pixel icon for the dialog, shows the crash report
        /// dialog, then returns false.
        /// </summary>
        public override bool OnUnhandledException(Exception ex)
        {
            var innerException = ex.InnerException;
            Logger.Log(string.Format(UnhandledExceptionFormat, ex.Message, innerException == null ? null : innerException.Message));

            FensaNorWindowController.BigIconSource = "pack://application:,,,/Images/icon_256.png";
            FensaNorWindowController.ShowCrashReportDialog(ex, FeedbackTypes.CrashReport);
            return false;
        }

        /// <summary>
        /// Names the new file one above the highest existing number: with log7.log present it opens
        /// log8.log, and with none it opens log1.log. Returns null if the folder is unavailable or
        /// opening fails.
        /// </summary>
        private static ILogger CreateLogger()
        {
            LoggerToTextFile logger;
            try
            {
                var logsDirectory = WorkDirectory.GetWorkSubDirectory("Logs", true);
                if (logsDirectory != null)
                {
                    var lastLogNumber = GetLastLogNumber(logsDirectory);
                    var fileLogger = new LoggerToTextFile(Path.Combine(logsDirectory.FullName, string.Format("log{0}.log", lastLogNumber + 1L)));
                    fileLogger.Open();
                    logger = fileLogger;
                }
                else
                {
                    logger = null;
                }
            }
            catch
            {
                logger = null;
            }

            return logger;
        }

        /// <summary>
        /// Points at the highest-numbered log, which is the current run's file once CreateLogger
        /// has run. With no logs it points to log0.log, which need not exist. Calling it also
        /// prunes old logs through GetLastLogNumber.
        /// </summary>
        public static FileInfo GetLatestLogFile()
        {
            FileInfo logFile = null;
            try
            {
                var logsDirectory = WorkDirectory.GetWorkSubDirectory("Logs", true);
                if (logsDirectory != null)
                {
                    var lastLogNumber = GetLastLogNumber(logsDirectory);
                    logFile = new FileInfo(Path.Combine(logsDirectory.FullName, string.Format("log{0}.log", lastLogNumber)));
                }
            }
            catch
            {
                logFile = null;
            }

            return logFile;
        }

        /// <summary>
        /// Finds the highest log file number and deletes all but the most recent log files.
        /// </summary>
        internal static long GetLastLogNumber(FileSystemInfo logsDirectory)
        {
            long lastLogNumber = 0L;
            if (logsDirectory == null)
                return lastLogNumber;

            try
            {
                var files = Directory.GetFiles(logsDirectory.FullName, "log*.log");
                var logFiles = new Dictionary<long, string>(files.Length);
                // The pattern is matched against the full path, and its first number group is
                // taken as the log number.
                var logNameRegex = new Regex("log([0-9]+).log", RegexOptions.IgnoreCase);

                foreach (var file in files)
                {
                    var match = logNameRegex.Match(file);
                    if (!match.Success)
                        continue;

                    try
                    {
                        // A number too large for long throws, and that file is skipped.
                        var number = long.Parse(match.Groups[1].Value);
                        logFiles[number] = file;
                        if (number > lastLogNumber)
                            lastLogNumber = number;
                    }
                    catch
                    {
                    }
                }

                foreach (var logFile in logFiles)
                {
                    // Keeps numbers above the highest minus 4: with a highest of 10, files 7 to 10
                    // stay and 6 and below are deleted, so after CreateLogger adds log11 five logs
                    // remain.
                    if (logFile.Key > lastLogNumber - 4L)
                        continue;

                    try
                    {
                        // Delete failures are ignored, so one locked file doesn't stop the rest.
                        File.Delete(logFile.Value);
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }

            // Returns 0 when the folder is null, has no matching files or can't be listed.
            return lastLogNumber;
        }
    }
}
