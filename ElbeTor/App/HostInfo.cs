/*
 * Identifies the Windows version, processor architecture, marketing release, processor ID, OS
 * caption and installed memory of the host. Each of the three properties computes its value on
 * first access and keeps it in a nullable static field. OsVersion combines Environment.OSVersion
 * with GetVersionEx and, for version 5.2, registry values. ProcessorArchitecture depends on
 * OsVersion to choose a native call, and ProductRelease reads the WMI caption returned by
 * GetOsCaption. Failures are swallowed and reported as Unknown, null or zero instead of being
 * thrown, except in GetProcessorId and GetOsCaption, which let errors from creating or enumerating
 * the WMI classes reach the caller.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Management;

namespace App
{
    internal partial class HostInfo
    {
        /// <summary>
        /// Null means not yet computed. For OsVersion and ProcessorArchitecture it also means the
        /// last attempt failed, so the next access tries again. ProductRelease always stores a
        /// value, Unknown included, after its first access.
        /// </summary>
        static WindowsVersion? _osVersion;
        static CpuArchitecture? _processorArchitecture;
        static WindowsRelease? _productRelease;
        /// <summary>
        /// ProductType values from the Windows API. They decide whether the workstation or the
        /// server name is chosen for a version number.
        /// </summary>
        const int VER_NT_WORKSTATION = 0x1;
        const int VER_NT_DOMAIN_CONTROLLER = 0x2;
        const int VER_NT_SERVER = 0x3;
        /// <summary>
        /// Fills OsVersionInfo. Only its success, ProductType and CsdVersion are used below; the
        /// version numbers come from Environment.OSVersion.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetVersionEx")]
        internal static extern bool GetVersionEx(ref OsVersionInfo lpVersionInfo);

        /// <summary>
        /// Field order and sizes must match the native extended version-info structure, because the
        /// struct is passed by reference and filled in place.
        /// </summary>
        internal struct OsVersionInfo
        {
            public int OsVersionInfoSize;
            public int MajorVersion;
            public int MinorVersion;
            public int BuildNumber;
            public int PlatformId;
            /// <summary>
            /// Marshalled as a fixed inline buffer of 128 characters, which is part of the size
            /// reported in OsVersionInfoSize.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string CsdVersion;
            public short ServicePackMajor;
            public short ServicePackMinor;
            public short SuiteMask;
            public byte ProductType;
            public byte Reserved;
        }
        /// <summary>
        /// Get the operating system type.
        /// </summary>
        public static WindowsVersion OsVersion
        {
            get
            {
                // The whole detection runs inside one try. An exception, or a false return from
                // GetVersionEx, leaves _osVersion null, so the getter returns Unknown and
                // detection runs again on the next access.
                if (!_osVersion.HasValue)
                {
                    try
                    {
                        OperatingSystem os = System.Environment.OSVersion;
                        OsVersionInfo osVersionInfo = new OsVersionInfo();
                        // The native call reads this size field to know which structure it
                        // received, so it must be set before the call.
                        osVersionInfo.OsVersionInfoSize = Marshal.SizeOf(typeof(OsVersionInfo));
                        if (GetVersionEx(ref osVersionInfo))
                        {
                            // These numbers may be replaced below for 5.2. Otherwise they pass
                            // straight into the platform switch.
                            int majorVersion = os.Version.Major;
                            int minorVersion = os.Version.Minor;
                            if (majorVersion == 5 && minorVersion == 2)
                            {
                                // For 5.2 the last two space-separated words of ProductName are
                                // read as the new major and minor numbers. If either word is not
                                // an integer, as in "Microsoft Windows Server 2003", or the name
                                // has a single word, the 5.2 from Environment.OSVersion is kept.
                                string productName = GetRegeditValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductName", "");
                                if (!string.IsNullOrEmpty(productName))
                                {
                                    string[] words = productName.Split(new char[] { ' ' });
                                    int productMajor, productMinor;
                                    if (words.Length >= 2 && int.TryParse(words[words.Length - 2], out productMajor) && int.TryParse(words[words.Length - 1], out productMinor))
                                    {
                                        majorVersion = productMajor;
                                        minorVersion = productMinor;
                                    }
                                }
                                // A ServerDatacenter edition at 5.2 gets -1.-1, which matches no
                                // branch in the switch. _osVersion then stays null, and the
                                // property returns Unknown.
                                if (IsServerDatacenter())
                                {
                                    majorVersion = -1;
                                    minorVersion = -1;
                                }
                            }

                            // Version numbers for each OS:
                            // Windows 7 (Workstation) -- 6.1
                            // Windows Server 2008 R2 (Server) -- 6.1
                            // Windows Server 2008 (Server) -- 6.0
                            // Windows Vista (Workstation) -- 6.0
                            // Windows Server 2003 (Server) -- 5.2
                            // Windows XP (Workstation) -- 5.1
                            // Windows 2000 (Both) -- 5.0
                            switch (os.Platform)
                            {
                                // Versions 3, 5.0, 5.1 and 10 map directly. The other listed
                                // versions only set a workstation and a server candidate, and
                                // ProductType below picks between them.
                                case PlatformID.Win32NT:
                                    WindowsVersion? workstation = null;
                                    WindowsVersion? server = null;
                                    if (majorVersion == 3)
                                        _osVersion = WindowsVersion.NT351;
                                    else if (majorVersion == 4)
                                    {
                                        workstation = WindowsVersion.NT4;
                                        server = WindowsVersion.NT4_SERVER;
                                    }
                                    else if (majorVersion == 5 && minorVersion == 0)
                                        _osVersion = WindowsVersion.WIN2000;
                                    else if (majorVersion == 5 && minorVersion == 1)
                                        _osVersion = WindowsVersion.XP;
                                    else if (majorVersion == 5 && minorVersion == 2)
                                    {
                                        workstation = WindowsVersion.XP_64;
                                        server = WindowsVersion.SERVER_2003;
                                    }
                                    else if (majorVersion == 6 && minorVersion == 0)
                                    {
                                        workstation = WindowsVersion.VISTA;
                                        server = WindowsVersion.SERVER_2008;
                                    }
                                    else if (majorVersion == 6 && minorVersion == 1)
                                    {
                                        workstation = WindowsVersion.SEVEN;
                                        server = WindowsVersion.SERVER_2008_R2;
                                    }
                                    else if (majorVersion == 6 && minorVersion == 2)
                                    {
                                        workstation = WindowsVersion.WIN8;
                                        server = WindowsVersion.SERVER_2012;
                                    }
                                    else if (majorVersion == 6 && minorVersion == 3)
                                    {
                                        workstation = WindowsVersion.WIN8p1;
                                        server = WindowsVersion.SERVER_2012_R2;
                                    }
                                    else if (majorVersion == 10)
                                        _osVersion = WindowsVersion.WIN10;
                                    // For example, 6.1 with ProductType 3 yields SERVER_2008_R2,
                                    // and 6.1 with ProductType 1 yields SEVEN. A ProductType
                                    // outside 1 to 3 leaves _osVersion null for these versions.
                                    if (osVersionInfo.ProductType == VER_NT_WORKSTATION && workstation.HasValue)
                                        _osVersion = workstation;
                                    else if ((osVersionInfo.ProductType == VER_NT_DOMAIN_CONTROLLER || osVersionInfo.ProductType == VER_NT_SERVER) && server.HasValue)
                                        _osVersion = server;
                                    break;

                                // The minor number picks the family, and for 4.0 and 4.10 an exact
                                // CsdVersion match picks the variant. Minor versions other than 0,
                                // 10 and 90 leave the value unset.
                                case PlatformID.Win32Windows:
                                    if (majorVersion == 4)
                                    {
                                        string csdVersion = osVersionInfo.CsdVersion;
                                        if (minorVersion == 0)
                                        {
                                            if (csdVersion == "C" || csdVersion == "B")
                                                _osVersion = WindowsVersion.WIN95_OSR2;
                                            else
                                                _osVersion = WindowsVersion.Win95;
                                        }
                                        else if (minorVersion == 10)
                                        {
                                            if (csdVersion == "A")
                                                _osVersion = WindowsVersion.WIN98_SE;
                                            else
                                                _osVersion = WindowsVersion.WIN98;
                                        }
                                        else if (minorVersion == 90)
                                            _osVersion = WindowsVersion.WINME;
                                    }
                                    break;
                            }
                        }
                    }
                    catch { }
                }
                // Unknown is returned without being cached, unlike ProductRelease.
                return (_osVersion != null) ? _osVersion.Value : WindowsVersion.Unknown;
            }
        }

        /// <summary>
        /// A missing key or value makes GetRegeditValue return an empty string, and StartsWith on
        /// an empty string returns false here.
        /// </summary>
        private static bool IsServerDatacenter()
        {
            if (GetRegeditValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "EditionID", "").StartsWith("ServerDatacenter", StringComparison.OrdinalIgnoreCase))
                return true;
            return false;
        }

        /// <summary>
        /// Reads one value at a registry path given as a root hive name followed by
        /// backslash-separated subkeys. It returns an empty string when the path has no subkey part
        /// or when any step throws. Examples of throwing steps are a subkey that cannot be opened
        /// and a value that is not a string. defaultValue only comes back when the key opens but
        /// the named value is absent.
        /// </summary>
        private static string GetRegeditValue(string subKeys, string fieldName, string defaultValue)
        {
            string returnValue = "";
            string separator = "";
            string subKeyPath = "";
            try
            {
                RegistryKey topKey = Registry.LocalMachine;
                // For example, "HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft" splits into the root word
                // and two subkeys, which the loop below joins back into "SOFTWARE\Microsoft".
                string[] regeditPath = subKeys.Split(new char[] { '\\' });
                if (regeditPath.Length > 0)
                {
                    // Upper-casing makes the hive name match case-insensitively. An unrecognised
                    // name keeps the LocalMachine default set above.
                    regeditPath[0] = regeditPath[0].ToUpper();
                    switch (regeditPath[0])
                    {
                        case @"HKEY_CLASSES_ROOT": topKey = Registry.ClassesRoot; break;
                        case @"HKEY_CURRENT_USER": topKey = Registry.CurrentUser; break;
                        case @"HKEY_LOCAL_MACHINE": topKey = Registry.LocalMachine; break;
                        case @"HKEY_USERS": topKey = Registry.Users; break;
                        case @"HKEY_CURRENT_CONFIG": topKey = Registry.CurrentConfig; break;
                    }
                    if (topKey != null)
                    {
                        for (int i = 1; i < regeditPath.Length; i++)
                        {
                            subKeyPath = subKeyPath + separator + regeditPath[i];
                            separator = "\\";
                        }
                        if (subKeyPath != "")
                        {
                            topKey = topKey.OpenSubKey(subKeyPath);
                            // The cast throws for non-string values, such as DWORDs, and the catch
                            // turns that into an empty result.
                            returnValue = (string)topKey.GetValue(fieldName, defaultValue);
                            topKey.Close();
                        }
                    }
                }
            }
            catch { }
            return returnValue;
        }

        /// <summary>
        /// Returns the processor architecture of the system.
        /// </summary>
        public static CpuArchitecture ProcessorArchitecture
        {
            get
            {
                if (!_processorArchitecture.HasValue)
                {
                    try
                    {
                        NativeMethods.SystemInfoStruct systemInfo = new NativeMethods.SystemInfoStruct();

                        // Comparison uses WindowsVersion's numeric order. Any exception, including
                        // one from OsVersion's native calls, leaves the field null, so the getter
                        // returns Unknown and retries on the next access.
                        if (OsVersion >= WindowsVersion.VISTA)
                        {
                            // Windows Vista and above use the GetNativeSystemInfo function
                            NativeMethods.GetNativeSystemInfo(ref systemInfo);
                        }
                        else
                        {
                            // Older OS's should use the GetSystemInfo funtion
                            NativeMethods.GetSystemInfo(ref systemInfo);
                        }
                        // Only 0 maps to X86 and both 9 and 6 map to X64. Every other reported
                        // value becomes Other, which, unlike Unknown, is cached.
                        switch (systemInfo.ProcessorArchitecture)
                        {
                            case 0:
                                _processorArchitecture = CpuArchitecture.X86;
                                break;
                            case 9:
                            case 6:
                                _processorArchitecture = CpuArchitecture.X64;
                                break;
                            default:
                                _processorArchitecture = CpuArchitecture.Other;
                                break;
                        }
                    }
                    catch { }
                }
                return (_processorArchitecture != null) ? _processorArchitecture.Value : CpuArchitecture.Unknown;
            }
        }

        /// <summary>
        /// Returns the Windows release taken from the operating system caption.
        /// </summary>
        public static WindowsRelease ProductRelease
        {
            get
            {
                // Any exception, including a WMI failure inside GetOsCaption, is caught and cached
                // as Unknown, so WMI is queried at most once per process.
                if (!_productRelease.HasValue)
                {
                    try
                    {
                        string caption = GetOsCaption();
                        if (caption != null)
                        {
                            caption = caption.ToLower();
                            // Substring tests run in this order on the lower-cased caption.
                            // "microsoft windows 8.1 pro" contains "windows 8" and becomes
                            // Windows8. A caption naming none of the four releases becomes Other.
                            if (caption.Contains("windows 7"))
                                _productRelease = WindowsRelease.Windows7;
                            else if (caption.Contains("windows 8"))
                                _productRelease = WindowsRelease.Windows8;
                            else if (caption.Contains("windows 10"))
                                _productRelease = WindowsRelease.Windows10;
                            else if (caption.Contains("windows 11"))
                                _productRelease = WindowsRelease.Windows11;
                            else
                                _productRelease = WindowsRelease.Other;
                        }
                        else
                            _productRelease = WindowsRelease.Unknown;
                    }
                    catch { _productRelease = WindowsRelease.Unknown; }
                }
                // Always has a value here, because every path above assigns one.
                return _productRelease.Value;
            }
        }

        public static bool IsModernWindows
        {
            get
            {
                // Relies on WindowsRelease's numeric order. Whether Other or Unknown count as
                // modern depends on where they sit in that enum.
                return ProductRelease > WindowsRelease.Windows8;
            }
        }

        /// <summary>
        /// Getting information of CPU.
        /// </summary>
        public static string GetProcessorId()
        {
            using (ManagementClass mc = new ManagementClass("Win32_Processor"))
            using (ManagementObjectCollection moc = mc.GetInstances())
            {
                foreach (ManagementObject mo in moc)
                {
                    try
                    {
                        // Returns the first processor whose ProcessorId can be read. A null value
                        // throws inside the try, and the loop moves on to the next instance. If no
                        // instance yields an ID, null is returned.
                        return mo.Properties["ProcessorId"].Value.ToString();
                    }
                    catch { }
                }
            }
            return null;
        }

        /// <summary>
        /// Getting the caption of the operating system.
        /// </summary>
        public static string GetOsCaption()
        {
            ManagementClass mc = new ManagementClass("Win32_OperatingSystem");
            ManagementObjectCollection moc = mc.GetInstances();
            foreach (ManagementObject mo in moc)
            {
                try
                {
                    // Same first-readable-instance pattern as GetProcessorId. The null result is
                    // what ProductRelease maps to Unknown.
                    return mo.Properties["Caption"].Value.ToString();
                }
                catch { }
            }
            return null;
        }

        /// <summary>
        /// Returns installed memory in bytes. It prefers the sum of module capacities from WMI and
        /// falls back to the OS memory status when that sum is zero. It returns 0 if both fail.
        /// </summary>
        public static ulong GetTotalPhysicalMemory()
        {
            ulong installedMem = 0;
            try
            {
                // Every memory module adds its Capacity, in bytes, to the total. Entries that are
                // missing or cannot be converted are skipped.
                ManagementObjectCollection moc = new ManagementObjectSearcher("SELECT Capacity FROM Win32_PhysicalMemory").Get();
                try
                {
                    foreach (ManagementObject mo in moc)
                    {
                        try
                        {
                            // For example, two modules of 8589934592 bytes give 17179869184. A
                            // module whose Capacity is missing or not convertible adds nothing,
                            // while the others still count.
                            installedMem += Convert.ToUInt64(mo.Properties["Capacity"].Value);
                        }
                        catch { }
                    }
                }
                finally
                {
                    if (moc != null)
                    {
                        moc.Dispose();
                    }
                }
            }
            catch { }
            // A zero total covers a failed query, no modules listed, or every capacity skipped,
            // and each of those falls through to the native call.
            if (installedMem == 0)
            {
                NativeMethods.MemoryStatusEx memoryStatus = new NativeMethods.MemoryStatusEx();
                // The native call requires the structure's length to be set before it is made. It
                // returns false, and this method returns 0, if the call fails.
                memoryStatus.Length = (uint)Marshal.SizeOf(typeof(NativeMethods.MemoryStatusEx));
                if (NativeMethods.GlobalMemoryStatusEx(ref memoryStatus))
                {
                    return memoryStatus.TotalPhys;
                }
                return 0;
            }
            return installedMem;
        }
    }
}
