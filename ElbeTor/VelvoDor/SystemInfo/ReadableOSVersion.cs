/*
 * Turns an OS-version enum value into a short display string such as "XP" or "Server 2008R2".
 * Members without a fixed string fall through to a live lookup. The lookup first reads the WMI
 * Caption of Win32_OperatingSystem and then, if that gives nothing, reads ProductName from the
 * HKLM CurrentVersion key. In both cases the "Microsoft" and "Windows" words are removed.
 * Exceptions from either source are swallowed rather than passed to the caller.
 */
using ElbeTor.VelvoDor.SystemInfo;
using System;
using System.Linq;
using System.Management;
using Microsoft.Win32;

namespace ElbeTor.VelvoDor.SystemInfo
{
    internal class ReadableOSVersion
    {
        /// <summary>
        /// Returns a readable OS Version
        /// </summary>
        internal static string GetOsVersion(ReadableOSVersionEnum osVersion)
        {
            // Only the members listed here have fixed strings. Any other value goes to
            // GetWidowsFriendlyName, including the Windows 95, 98, Me, NT and 8.1-era members that
            // SystemInfo.OsVersion can produce.
            switch (osVersion)
            {
                case ReadableOSVersionEnum.Unknown:
                    return "Unknown";
                case ReadableOSVersionEnum.Windows2000:
                    return "2000";
                case ReadableOSVersionEnum.WindowsXP:
                    return "XP";
                case ReadableOSVersionEnum.WindowsServer2003:
                    return "Server 2003";
                case ReadableOSVersionEnum.WindowsVista:
                    return "Vista";
                case ReadableOSVersionEnum.WindowsServer2008:
                    return "Server 2008";
                case ReadableOSVersionEnum.WindowsSeven:
                    return "7";
                case ReadableOSVersionEnum.WindowsServer2008R2:
                    return "Server 2008R2";
                case ReadableOSVersionEnum.WindowsEight:
                    return "8";
                case ReadableOSVersionEnum.WindowsEightServer:
                    return "Server 8";
                case ReadableOSVersionEnum.WindowsTen:
                    return "10";
                default:
                    return GetWidowsFriendlyName();
            }
        }

        /// <summary>
        /// Gets a Readable name of the OS
        /// </summary>
        internal static string GetWidowsFriendlyName()
        {
            // retVal starts empty, so a WMI query that returns no rows falls through to the
            // registry branch.
            string retVal = string.Empty;

            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem"))
                using (ManagementObjectCollection results = searcher.Get())
                {
                    foreach (ManagementObject managementObject in results)
                    {
                        // Only the first instance's Caption is used. A null Caption throws here
                        // and is absorbed by the catch, which resets retVal to empty.
                        retVal = managementObject["Caption"].ToString();
                        break;
                    }
                }

                // For example, "Microsoft Windows 10 Pro" becomes " 10 Pro" after the two replaces
                // and "10 Pro" after the trim.
                retVal = retVal.Replace("Microsoft", "");
                retVal = retVal.Replace("Windows", "");
                retVal = retVal.Trim();
            }
            catch
            {
                retVal = string.Empty;
            }

            if (!string.IsNullOrEmpty(retVal))
            {
                return retVal;
            }

            try
            {
                RegistryKey rk = null;

                try
                {
                    // Picks the registry view that matches the OS bitness. A 32-bit process on
                    // 64-bit Windows then reads the native key and not the WOW64-redirected copy.
                    using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32))
                    {
                        // rk is its own key object, and it is closed explicitly below on both the
                        // success and the exception path.
                        rk = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", false);
                    }

                    if (rk != null)
                    {
                        // Each value is read only if its name is present, so a missing EditionID
                        // or ProductName becomes null instead of throwing.
                        string edition = rk.GetValueNames().Contains("EditionID") ? (rk.GetValue("EditionID").ToString()) : null;
                        string productName = rk.GetValueNames().Contains("ProductName") ? (rk.GetValue("ProductName").ToString()) : null;

                        if (!String.IsNullOrEmpty(productName))
                        {
                            productName = productName.Replace("Microsoft", "");
                            productName = productName.Replace("Windows", "");
                            if (!string.IsNullOrEmpty(edition))
                            {
                                // Also strips the edition text. For example, ProductName "Windows
                                // 10 Enterprise" with EditionID "Enterprise" ends up as "10".
                                productName = productName.Replace(edition, "");
                            }
                            productName = productName.Trim();
                        }

                        // When ProductName is missing, retVal becomes null here and null is what
                        // the method returns.
                        retVal = productName;

                        rk.Close();
                    }
                }
                catch
                {
                    if (rk != null)
                        rk.Close();
                }
            }
            catch
            {
                // Failures inside the inner try are handled there and leave retVal empty. This
                // branch runs only if that inner handler itself throws.
                retVal = "Unknown";
            }
                        
            return retVal;
        }

    }
}
