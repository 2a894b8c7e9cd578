/*
 * Sets up the settings folder and the saved color palette, then reads the command line into a
 * color choice and a list of folders before the main window opens. The palette is loaded from
 * colors.txt or seeded with defaults. From then on, each change to it rewrites the file and
 * rechecks Explorer integration. If the current user can't fully use one of the folders, the app
 * relaunches itself elevated and quits; if no folders are given, it just quits. Analytics is on
 * only when a registry value allows it, and unhandled dispatcher exceptions become two tracker
 * events once version info is known.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using ColorConversion;
using Common.Core.Logging;
using Common.WinInterop.Helpers;
using GoogleAnalytics.MeasurementProtocol;
using GoogleAnalytics.MeasurementProtocol.Measurements;
using Microsoft.Win32;

namespace FolderColorPicker
{
    /// <summary>
    /// Application entry logic: reads the color and folders to work on from the command line.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The name of the folder in the user's application data that holds the program's settings.
        /// </summary>
        public const string AppFolderName = "FolderColorize";

        /// <summary>
        /// Key under HKEY_LOCAL_MACHINE whose AllowAnonymousReport value turns analytics on; the
        /// same key is also passed to the measurements setup.
        /// </summary>
        private const string AnalyticsRegistryKey = "SOFTWARE\\Dratedex\\FC2PRO";

        /// <summary>
        /// The folders given on the command line.
        /// </summary>
        public static List<string> FolderPaths = new List<string>();

        /// <summary>
        /// Full path of the settings folder, set by InitializeAppDataFolder, which OnStartup must
        /// call before building any file path from it.
        /// </summary>
        private string appDataFolder;

        /// <summary>
        /// True once a /c: argument has been accepted; from then on, later /c: arguments are
        /// ignored.
        /// </summary>
        public static bool HasColor { get; set; }

        /// <summary>
        /// The chosen color: Transparent when the argument was /c:_, otherwise the color of the
        /// matching palette entry.
        /// </summary>
        public static System.Drawing.Color Color { get; set; }

        public Assembly Assembly { get; private set; }

        public FileVersionInfo AppInfo { get; private set; }

        /// <summary>
        /// Created at the end of OnStartup, after AllowAnalyticsTracking is known; it stays null
        /// when startup ends early.
        /// </summary>
        public Tracker GoogleTracker { get; private set; }

        /// <summary>
        /// False until InitializeAnalyticsTrackingAvailability reads the registry, and
        /// TrackMeasurement sends nothing while it is false.
        /// </summary>
        public bool AllowAnalyticsTracking { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            InitializeAppDataFolder();
            Dispatcher.UnhandledException += DispatcherOnUnhandledException;

            var colorsFilePath = Path.Combine(appDataFolder, "colors.txt");
            // LoadFromFile returns false when the file is missing or cannot be parsed, and then
            // the seven defaults are appended and written out so the next start finds a file.
            // Entries read before a bad line stay in the palette. Loading and seeding happen
            // before the CollectionChanged handlers are attached, so these Adds don't each rewrite
            // the file.
            if (!ColorCollection.Collection.LoadFromFile(colorsFilePath))
            {
                ColorCollection.Collection.Add(new ColorData { Name = "Turquoise", AssignedColor = System.Drawing.Color.FromArgb(255, 26, 188, 156) });
                ColorCollection.Collection.Add(new ColorData { Name = "Sun Flower", AssignedColor = System.Drawing.Color.FromArgb(255, 241, 196, 14) });
                ColorCollection.Collection.Add(new ColorData { Name = "Emerald", AssignedColor = System.Drawing.Color.FromArgb(255, 39, 175, 97) });
                ColorCollection.Collection.Add(new ColorData { Name = "Carrot", AssignedColor = System.Drawing.Color.FromArgb(255, 230, 127, 34) });
                ColorCollection.Collection.Add(new ColorData { Name = "Peter River", AssignedColor = System.Drawing.Color.FromArgb(255, 27, 154, 243) });
                ColorCollection.Collection.Add(new ColorData { Name = "Alizarin", AssignedColor = System.Drawing.Color.FromArgb(255, 231, 76, 60) });
                ColorCollection.Collection.Add(new ColorData { Name = "Wisteria", AssignedColor = System.Drawing.Color.FromArgb(255, 142, 68, 174) });
                ColorCollection.Collection.SaveToFile(colorsFilePath);
            }

            // Keep the colors file in sync with the palette.
            ColorCollection.Collection.CollectionChanged += (sender, args) => ColorCollection.Collection.SaveToFile(colorsFilePath);
            // The Explorer context menu offers the palette, so it follows it too.
            ColorCollection.Collection.CollectionChanged += (sender, args) => ExplorerIntegration.CheckIntegration();
            // Run once here as well, because the handlers above fire only on later changes.
            ExplorerIntegration.CheckIntegration();

            // Arguments are handled in order, and anything that is neither a /c: option nor an
            // existing directory, such as /restart, is ignored.
            foreach (var arg in e.Args)
            {
                if (arg.StartsWith("/c:") && !HasColor)
                {
                    // Quote characters at either end of the name are removed. The name must match
                    // a palette entry exactly (case-sensitive); an unknown name is skipped, and a
                    // later /c: argument can still set the color.
                    var colorName = arg.Substring(3).Trim('"');
                    // The name "_" selects Transparent rather than a palette color.
                    if (colorName == "_")
                    {
                        HasColor = true;
                        Color = System.Drawing.Color.Transparent;
                        continue;
                    }

                    if (!ColorCollection.Collection.ContainsName(colorName))
                        continue;

                    HasColor = true;
                    Color = ColorCollection.Collection[colorName].AssignedColor;
                    continue;
                }

                if (Directory.Exists(arg))
                {
                    // A single folder without access ends this run: the app relaunches with the
                    // full original argument list and returns before StartupUri is set, so no
                    // window opens.
                    if (!HasFolderAccess(arg))
                    {
                        RestartAsAdministrator(e);
                        return;
                    }

                    FolderPaths.Add(arg);
                }
            }

            // Shutdown is only requested here, so startup must end here too, or the main window
            // would still open.
            if (FolderPaths.Count == 0)
            {
                Current.Shutdown();
                return;
            }

            // Set only after at least one folder was accepted, so the main window opens only when
            // there is work to do.
            StartupUri = new Uri("MainWindow.xaml", UriKind.Relative);

            // The version info supplies ProductName and ProductVersion to the exception events.
            Assembly = Assembly.GetExecutingAssembly();
            if (Assembly != null)
                AppInfo = FileVersionInfo.GetVersionInfo(Assembly.Location);

            // Must run before any tracking, because TrackMeasurement checks AllowAnalyticsTracking
            // first.
            InitializeAnalyticsTrackingAvailability();
            GoogleTracker = new Tracker(new GeneralMeasurements("UA-XXXXXXXX-X", "1", AnalyticsRegistryKey));
        }

        /// <summary>
        /// Returns true only if one ACL rule, explicit or inherited, whose SID the current user
        /// belongs to grants the read-data, write-data, execute, read-attributes and
        /// read-extended-attributes bits by itself. Rights spread over several rules don't count.
        /// Any failure, such as being unable to read the ACL, gives false, which OnStartup treats
        /// as a reason to elevate.
        /// </summary>
        private static bool HasFolderAccess(string folder)
        {
            try
            {
                // Rules are requested as SecurityIdentifier so they can be matched with IsInRole,
                // which covers group membership as well as the user's own SID.
                var rules = Directory.GetAccessControl(folder).GetAccessRules(true, true, typeof(SecurityIdentifier));
                var principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                foreach (AuthorizationRule rule in rules)
                {
                    var accessRule = rule as FileSystemAccessRule;
                    if (accessRule == null)
                        continue;
                    if (accessRule.IdentityReference == null)
                        continue;

                    var securityIdentifier = accessRule.IdentityReference as SecurityIdentifier;
                    if (securityIdentifier == null)
                        continue;
                    if (!principal.IsInRole(securityIdentifier))
                        continue;

                    if ((accessRule.FileSystemRights & FileSystemRights.ReadData) != 0 &&
                        (accessRule.FileSystemRights & FileSystemRights.WriteData) != 0 &&
                        (accessRule.FileSystemRights & FileSystemRights.ReadData) != 0 &&
                        (accessRule.FileSystemRights & FileSystemRights.ExecuteFile) != 0 &&
                        (accessRule.FileSystemRights & FileSystemRights.ReadAttributes) != 0 &&
                        (accessRule.FileSystemRights & FileSystemRights.ReadExtendedAttributes) != 0)
                    {
                        return true;
                    }
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// If the user is already an administrator, no new process is started and the app just
        /// shuts down. Otherwise it launches itself with the runas verb, which asks for elevation.
        /// A refused prompt or a failed start is swallowed, and this instance still shuts down.
        /// </summary>
        private void RestartAsAdministrator(StartupEventArgs e)
        {
            if (!IsUserAdministrator())
            {
                // "/restart" makes the elevated copy the first instance while this one still runs.
                var startInfo = new ProcessStartInfo(Assembly.GetExecutingAssembly().Location, "/restart " + string.Join(" ", e.Args.Select(QuoteArgument).ToArray()))
                {
                    Verb = "runas"
                };
                try
                {
                    Process.Start(startInfo);
                }
                catch
                {
                }
            }

            Shutdown();
        }

        /// <summary>
        /// Quotes one argument so the Windows command-line parser gives it back unchanged.
        /// Backslashes stay as they are unless they come right before a quote or the closing quote,
        /// where they are doubled. For example, a\"b becomes "a\\\"b" and C:\Dir\ becomes
        /// "C:\Dir\\".
        /// </summary>
        private static string QuoteArgument(string argument)
        {
            var builder = new StringBuilder("\"");
            var backslashes = 0;
            foreach (var character in argument)
            {
                if (character == '\\')
                {
                    backslashes++;
                    continue;
                }

                // Pending backslashes are written now: doubled plus one before a quote, so the
                // quote stays literal, and unchanged before any other character.
                builder.Append('\\', character == '"' ? backslashes * 2 + 1 : backslashes);
                builder.Append(character);
                backslashes = 0;
            }

            // Trailing backslashes are doubled because the closing quote comes next and must not
            // be escaped.
            builder.Append('\\', backslashes * 2);
            return builder.Append('"').ToString();
        }

        private static bool IsUserAdministrator()
        {
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Combines the roaming application data folder with AppFolderName and creates it if
        /// needed; a creation failure throws out of OnStartup.
        /// </summary>
        private void InitializeAppDataFolder()
        {
            appDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppFolderName);
            if (!Directory.Exists(appDataFolder))
                Directory.CreateDirectory(appDataFolder);
        }

        /// <summary>
        /// Sends one measurement at once and returns whether it went out. With analytics off it
        /// returns false without touching GoogleTracker, which may still be null.
        /// </summary>
        public bool TrackMeasurement(IMeasurement measurement)
        {
            if (!AllowAnalyticsTracking)
                return false;

            GoogleTracker.AddMeasurement(measurement);
            var tracked = GoogleTracker.Track();
            if (!tracked)
                Logger.Log("Application crashes track is not sent");
            return tracked;
        }

        private void InitializeAnalyticsTrackingAvailability()
        {
            Logger.Log("InitializeAnalyticsTrackingAvailability called");
            AllowAnalyticsTracking = false;
            try
            {
                // The key is opened read-only, and a missing key leaves tracking off.
                var key = RegistryHelper.SafeOpenSubKey(Registry.LocalMachine, AnalyticsRegistryKey, false);
                if (key != null)
                {
                    // Convert.ToBoolean gives false for a null value and true for any nonzero
                    // DWORD. A string other than True or False throws, is logged below and leaves
                    // tracking off.
                    AllowAnalyticsTracking = Convert.ToBoolean(RegistryHelper.SafeGetValue(key, "AllowAnonymousReport", null, RegistryValueOptions.None));
                }
            }
            catch (Exception ex)
            {
                Logger.Log(string.Format("InitializeAnalyticsTrackingAvailability failed : \n {0} \n", ex.Message));
            }
        }

        private void DispatcherOnUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs args)
        {
            // AppInfo is only set late in OnStartup; an exception thrown before that point is not
            // tracked.
            var app = (App)Current;
            if (app.AppInfo == null)
                return;

            // Two events are sent per exception: this one carries the full exception text and the
            // next one its Source. The product name and text fields are URL-escaped first.
            IMeasurement detailsMeasurement = new EventMeasurement(
                Uri.EscapeDataString(app.AppInfo.ProductName),
                "Exception",
                Uri.EscapeDataString(args.Exception.Message),
                Uri.EscapeDataString(args.Exception.ToString()),
                app.AppInfo.ProductVersion,
                0u);
            app.TrackMeasurement(detailsMeasurement);

            IMeasurement sourceMeasurement = new EventMeasurement(
                Uri.EscapeDataString(app.AppInfo.ProductName),
                "Exception",
                Uri.EscapeDataString(args.Exception.Message),
                Uri.EscapeDataString(args.Exception.Source),
                app.AppInfo.ProductVersion,
                0u);
            // Handled is left unchanged, so this handler does not mark the exception as dealt
            // with.
            app.TrackMeasurement(sourceMeasurement);
        }
    }
}
