using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace Common.Helpers.UninstallList
{
    public enum BrowserName
    {
        Chrome,
        Opera,
        OperaDeveloper
    }

    public enum UninstallListScopeType
    {
        /// <summary>
        /// The current user's and the machine's uninstall lists.
        /// </summary>
        SearchHelper,
        /// <summary>
        /// Also the 32-bit programs' list on a 64-bit system.
        /// </summary>
        ForAllScope
    }

    public class BrowserInfo
    {
        public string InstallLocation { get; set; }
    }

    /// <summary>
    /// Reads the programs' uninstall entries from the registry.
    /// </summary>
    public static class SystemUninstallListHelper
    {
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        private const string Wow64UninstallKey = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>
        /// The start of each browser's DisplayName in the uninstall list.
        /// </summary>
        private static readonly Dictionary<BrowserName, string> DisplayNames = new Dictionary<BrowserName, string>
        {
            { BrowserName.Chrome, "Google Chrome" },
            { BrowserName.Opera, "Opera Stable" },
            { BrowserName.OperaDeveloper, "Opera developer" }
        };

        /// <summary>
        /// The browser's first uninstall entry in the scope; an empty BrowserInfo when it has none.
        /// </summary>
        public static BrowserInfo GetBrowserInfo(BrowserName browserName, UninstallListScopeType scope)
        {
            var lists = new List<KeyValuePair<RegistryKey, string>>
            {
                new KeyValuePair<RegistryKey, string>(Registry.CurrentUser, UninstallKey),
                new KeyValuePair<RegistryKey, string>(Registry.LocalMachine, UninstallKey)
            };

            if (scope == UninstallListScopeType.ForAllScope)
                lists.Add(new KeyValuePair<RegistryKey, string>(Registry.LocalMachine, Wow64UninstallKey));

            foreach (var list in lists)
            {
                try
                {
                    using (RegistryKey uninstall = list.Key.OpenSubKey(list.Value))
                    {
                        if (uninstall == null)
                            continue;

                        foreach (string name in uninstall.GetSubKeyNames())
                        {
                            using (RegistryKey entry = uninstall.OpenSubKey(name))
                            {
                                string displayName = entry?.GetValue("DisplayName") as string;

                                if (displayName != null && displayName.StartsWith(DisplayNames[browserName], StringComparison.OrdinalIgnoreCase))
                                    return new BrowserInfo { InstallLocation = entry.GetValue("InstallLocation") as string };
                            }
                        }
                    }
                }
                catch { }
            }

            return new BrowserInfo();
        }
    }
}
