/*
 * Turns an OsVersion into a display name. Listed versions map to fixed table strings, and any
 * other value falls back to a live lookup. QueryOsCaption first runs a WMI query, takes a property
 * of the first result, removes two table substrings and trims. If that fails or comes out empty,
 * it reads two values from a LocalMachine registry key and cleans them the same way.
 */
using System;
using Microsoft.Win32;
using System.Management;
using System.Linq;
#pragma warning disable CS1591,CS1573,CS0419,CS1570,CS1584,CS1658

namespace App
{
    internal class OperatingSystemNames
    {
        public OperatingSystemNames()
        {
        }

        /// <summary>
        /// Every value without a case here, including any enum member added later, reaches
        /// QueryOsCaption.
        /// </summary>
        internal static string GetOsName(OsVersion version)
        {
            switch (version)
            {
                case OsVersion.Windows2000:
                    return StringTable.Get(8602);
                case OsVersion.WindowsXp:
                    return StringTable.Get(8617);
                case OsVersion.WindowsXp64:
                    return StringTable.Get(8626);
                case OsVersion.WindowsServer2003:
                    return StringTable.Get(8631);
                case OsVersion.WindowsVista:
                    return StringTable.Get(8654);
                case OsVersion.WindowsServer2008:
                    return StringTable.Get(8665);
                case OsVersion.Windows7:
                    return StringTable.Get(8688);
                case OsVersion.WindowsServer2008R2:
                    return StringTable.Get(8691);
                case OsVersion.Windows8:
                    return StringTable.Get(8718);
                case OsVersion.Windows81:
                    return StringTable.Get(8721);
                case OsVersion.Windows10:
                    return StringTable.Get(8738);
            }

            return QueryOsCaption();
        }

        internal static string QueryOsCaption()
        {
            var result = string.Empty;

            try
            {
                // Only the first WMI result is read. A missing property makes ToString throw, and
                // the catch turns that into an empty string.
                var searcher = new ManagementObjectSearcher(StringTable.Get(8743));

                foreach (ManagementObject mo in searcher.Get())
                {
                    result = mo[StringTable.Get(4299)].ToString();
                    break;
                }

                result = result.Replace(StringTable.Get(8826), "");
                result = result.Replace(StringTable.Get(8845), "");
                result = result.Trim();
            }
            catch
            {
                result = string.Empty;
            }

            if (!string.IsNullOrEmpty(result))
                return result;

            try
            {
                RegistryKey key = null;

                try
                {
                    // Opens LocalMachine in the view that matches the OS bitness, so a 32-bit
                    // process still reads the 64-bit registry on a 64-bit system.
                    key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32);
                    key = key.OpenSubKey(StringTable.Get(8860), false);

                    if (key != null)
                    {
                        // GetValue is called only for names in the list, because a missing value
                        // would return null and ToString would throw.
                        var id = key.GetValueNames().Contains(StringTable.Get(8949)) ? key.GetValue(StringTable.Get(8949)).ToString() : string.Empty;
                        var info = key.GetValueNames().Contains(StringTable.Get(8968)) ? key.GetValue(StringTable.Get(8968)).ToString() : string.Empty;

                        if (!string.IsNullOrEmpty(info))
                        {
                            info = info.Replace(StringTable.Get(8826), "");
                            info = info.Replace(StringTable.Get(8845), "");

                            // Cuts the first value's text out of the second: id "AB" and info
                            // "Name AB" leave "Name" after trimming.
                            if (!string.IsNullOrEmpty(id))
                                info = info.Replace(id, "");

                            info = info.Trim();
                        }

                        result = info;
                        key.Close();
                    }
                }
                catch
                {
                    // A registry failure only closes the key; result keeps the empty string from
                    // the failed WMI step.
                    if (key != null)
                        key.Close();
                }
            }
            catch
            {
                // Falls back to the same table entry as the Windows2000 case.
                result = StringTable.Get(8602);
            }

            return result;
        }
    }
}
