using System;
using Microsoft.Win32;

namespace Alvario.Common.RegistryUtilities
{
    /// <summary>
    /// Looks up keys and values given by full paths such as "HKEY_CURRENT_USER\Software\Foo".
    /// </summary>
    public static class RegistryHelper
    {
        /// <summary>
        /// Returns the hive the path starts with and leaves the rest of the path in path; null when
        /// the path names no hive.
        /// </summary>
        public static RegistryKey GetKeyAndSubkey(ref string path)
        {
            // Only the first backslash splits the path: "HKCU\Software\Foo" gives HKCU and
            // "Software\Foo". A bare "HKCU" leaves an empty path.
            var separator = path.IndexOf('\\');
            var hiveName = separator < 0 ? path : path.Substring(0, separator);
            RegistryKey hive;
            // The match ignores case and culture, so "hklm" works too.
            switch (hiveName.ToUpperInvariant())
            {
                case "HKEY_CURRENT_USER":
                case "HKCU":
                    hive = Registry.CurrentUser;
                    break;
                case "HKEY_LOCAL_MACHINE":
                case "HKLM":
                    hive = Registry.LocalMachine;
                    break;
                case "HKEY_CLASSES_ROOT":
                case "HKCR":
                    hive = Registry.ClassesRoot;
                    break;
                case "HKEY_USERS":
                case "HKU":
                    hive = Registry.Users;
                    break;
                case "HKEY_CURRENT_CONFIG":
                case "HKCC":
                    hive = Registry.CurrentConfig;
                    break;
                default:
                    // When no hive matches, path is left unchanged.
                    return null;
            }

            path = separator < 0 ? string.Empty : path.Substring(separator + 1);
            return hive;
        }

        public static bool RegistryKeyExists(string keyPath)
        {
            try
            {
                // A null keyPath throws inside the try, so the result is false.
                var subkey = keyPath;
                var hive = GetKeyAndSubkey(ref subkey);
                // An unknown hive gives null. using accepts null, so the result is false without
                // an exception.
                using (var key = hive?.OpenSubKey(subkey))
                {
                    // OpenSubKey opens the key read-only. A key the user may not read throws
                    // SecurityException, which is caught below as false.
                    return key != null;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool RegistryValueExists(string keyPath, string valueName)
        {
            try
            {
                var subkey = keyPath;
                var hive = GetKeyAndSubkey(ref subkey);
                using (var key = hive?.OpenSubKey(subkey))
                {
                    // Pass RegistryStrings.DefaultValueName to ask about the key's unnamed value.
                    return key?.GetValue(valueName) != null;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
