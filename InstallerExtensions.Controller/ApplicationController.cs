/*
 * Reads two values from machine-wide registry keys and stores them in UserSettings as the
 * installer language and a flag for sharing system information, then saves
 * Properties.Settings.Default. Run is separate: it builds, initializes and runs the App, and
 * reports any exception as exit code 2. Both registry readers open a key read-only and check that
 * the value name exists before reading it. Each reader closes its key in a finally block.
 */
using System;
using System.Collections.Generic;
using EmbeddedStrings;
using Microsoft.Win32;

namespace InstallerExtensions.Controller
{
    public class ApplicationController
    {
        public ApplicationController()
        {
        }

        public void Initialize()
        {
            UserSettings.Language = GetInstallerLanguage();
            UserSettings.PrivacyShareSystemInfo = GetPrivacyShareSystemInfo();
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// The args parameter is not used. On success the exit code is whatever App.Run returns.
        /// </summary>
        public int Run(string[] args)
        {
            try
            {
                App app = new App();
                app.InitializeComponent();
                return app.Run();
            }
            catch
            {
                // Any exception from construction, component setup or the run loop becomes exit
                // code 2 and does not propagate.
                return 2;
            }
        }

        string GetInstallerLanguage()
        {
            RegistryKey webInfoKey = null;

            try
            {
                // OpenSubKey returns null when the key is absent, which leads to the fallback
                // return at the end.
                webInfoKey = Registry.LocalMachine.OpenSubKey(StringTable.ReadString(2223));

                if (webInfoKey != null)
                {
                    // Checking the name list first means GetValue is only called for a value that
                    // exists.
                    List<string> valueNames = new List<string>(webInfoKey.GetValueNames());

                    if (valueNames.Contains(StringTable.ReadString(2413)))
                    {
                        // The value is lowercased before the exact-match comparisons below.
                        string regInstalledLanguage = webInfoKey.GetValue(StringTable.ReadString(2413)).ToString().ToLower();

                        // There are twelve table pairs, tested in order, and the first match wins.
                        // A value that matches none falls through to the fallback.
                        if (regInstalledLanguage == StringTable.ReadString(2454))
                            return StringTable.ReadString(2640);
                        if (regInstalledLanguage == StringTable.ReadString(2469))
                            return StringTable.ReadString(2645);
                        if (regInstalledLanguage == StringTable.ReadString(2484))
                            return StringTable.ReadString(2650);
                        if (regInstalledLanguage == StringTable.ReadString(2503))
                            return StringTable.ReadString(2655);
                        if (regInstalledLanguage == StringTable.ReadString(2516))
                            return StringTable.ReadString(2660);
                        if (regInstalledLanguage == StringTable.ReadString(2529))
                            return StringTable.ReadString(2665);
                        if (regInstalledLanguage == StringTable.ReadString(2544))
                            return StringTable.ReadString(2670);
                        if (regInstalledLanguage == StringTable.ReadString(2559))
                            return StringTable.ReadString(2675);
                        if (regInstalledLanguage == StringTable.ReadString(2572))
                            return StringTable.ReadString(2680);
                        if (regInstalledLanguage == StringTable.ReadString(2591))
                            return StringTable.ReadString(2685);
                        if (regInstalledLanguage == StringTable.ReadString(2608))
                            return StringTable.ReadString(2690);
                        if (regInstalledLanguage == StringTable.ReadString(2623))
                            return StringTable.ReadString(2695);
                    }
                }
            }
            catch
            {

            }
            finally
            {
                // Errors while reading are swallowed by the empty catch. The key is closed on
                // every path, including the early returns above.
                webInfoKey?.Close();
            }
            // The fallback is the same string that the first mapping returns.
            return StringTable.ReadString(2640);
        }

        /// <summary>
        /// There is no catch here, so registry errors propagate to Initialize, unlike in
        /// GetInstallerLanguage.
        /// </summary>
        private bool GetPrivacyShareSystemInfo()
        {
            bool result = false;

            RegistryKey shareInfoKey = null;
            try
            {
                shareInfoKey = Registry.LocalMachine.OpenSubKey(StringTable.ReadString(1));
                if (shareInfoKey != null)
                {
                    List<string> valueNames = new List<string>(shareInfoKey.GetValueNames());

                    if (valueNames.Contains(StringTable.ReadString(2700)))
                    {
                        string strShareSystemInfo = shareInfoKey.GetValue(StringTable.ReadString(2700)).ToString();

                        // The comparison ignores case. A missing key, a missing value or any other
                        // text leaves the result false.
                        result = strShareSystemInfo.Equals(StringTable.ReadString(45), StringComparison.OrdinalIgnoreCase);
                    }
                }
            }
            finally
            {
                shareInfoKey?.Close();
            }
            return result;
        }
    }

}
