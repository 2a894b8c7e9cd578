/*
 * Detects and caches facts about the host: OS release, processor architecture and hypervisor
 * brand. It also offers WMI queries for BIOS vendor, system model and installed memory. OsVersion
 * takes its major and minor numbers from Environment.OSVersion and the product type and
 * service-pack text from GetVersionEx. A reported 6.2 is corrected from the registry. OsPlatform
 * reads OsVersion first to choose which native system-info call to make, and IsOnVirtualMachine
 * builds on SystemVirtualization, which in turn uses GetSystemModel. The results are kept in
 * nullable static fields without locking.
 */
namespace ElbeTor.VelvoDor.SystemInfo
{
    using System;
    using System.Management;
    using System.Runtime.InteropServices;
    using ElbeTor.VelvoDor.WinInterop;

    internal class SystemInfo
    {
        /// <summary>
        /// The caller must set dwOSVersionInfoSize before calling. A size equal to the EX layout
        /// makes the call fill the product-type and suite fields.
        /// </summary>
        [DllImport("kernel32.dll")]
        internal static extern bool GetVersionEx(ref OSVERSIONINFOEX osVersionInfo);

        /// <summary>
        /// Field order and widths follow the native OSVERSIONINFOEX. szCSDVersion is an inline
        /// 128-character buffer. Any layout change alters the size passed in dwOSVersionInfoSize.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct OSVERSIONINFOEX
        {
            public int dwOSVersionInfoSize;
            public int dwMajorVersion;
            public int dwMinorVersion;
            public int dwBuildNumber;
            public int dwPlatformId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;
            public short wServicePackMajor;
            public short wServicePackMinor;
            public short wSuiteMask;
            public byte wProductType;
            public byte wReserved;
        }

        /// <summary>
        /// Null means not yet determined. osVersion stays null when no case below matches or the
        /// lookup throws, so those reads are retried on every access.
        /// </summary>
        private static ReadableOSVersionEnum? osVersion;
        private static Platform? osPlatform;
        private static SystemVirtualizationType? systemVirtualization;

        /// <summary>
        /// Gets the Operation System Version
        /// </summary>
        public static ReadableOSVersionEnum OsVersion
        {
            get
            {
                if (!osVersion.HasValue)
                {
                    try
                    {
                        System.OperatingSystem OS = Environment.OSVersion;
                        OSVERSIONINFOEX osVersionInfo = new OSVERSIONINFOEX();
                        osVersionInfo.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));
                        if (GetVersionEx(ref osVersionInfo))
                        {
                            // Major and minor come from Environment.OSVersion, not from the
                            // struct. The struct supplies only wProductType and szCSDVersion.
                            int majorVersion = OS.Version.Major;
                            int minorVersion = OS.Version.Minor;

                            #region Get Expected Versions
                            // Only a reported 6.2 triggers the registry correction. Any other
                            // version number is trusted as reported.
                            if (majorVersion == 6 && minorVersion == 2)
                            {
                                // A CurrentVersion such as "6.3" gives major 6 and minor 3. A
                                // value without a dot throws at versionParts[1], the outer catch
                                // absorbs it, and the result is Unknown.
                                string lastKnownVersion = RegistryRead("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "CurrentVersion", "");
                                if (!string.IsNullOrEmpty(lastKnownVersion))
                                {
                                    string[] versionParts = lastKnownVersion.Split('.');
                                    majorVersion = Convert.ToInt32(versionParts[0]);
                                    minorVersion = Convert.ToInt32(versionParts[1]);
                                }
                                // A ProductName starting with "Windows 10" overrides whatever
                                // CurrentVersion produced, forcing 10.0.
                                if (IsWindows10())
                                {
                                    majorVersion = 10;
                                    minorVersion = 0;
                                }

                            }


                            #endregion

                            switch (OS.Platform)
                            {
                                case PlatformID.Win32Windows:
                                    {
                                        // On the 9x line, the minor number picks the release and
                                        // the service-pack letter picks the sub-release. For
                                        // example, 4.10 with "A" gives Windows98SecondEdition, and
                                        // 4.0 with "B" gives Windows95OSR2. Any other minor value
                                        // leaves osVersion unset.
                                        if (majorVersion == 4)
                                        {
                                            string csdVersion = osVersionInfo.szCSDVersion;
                                            switch (minorVersion)
                                            {
                                                case 0:
                                                    if (csdVersion == "B" || csdVersion == "C")
                                                        osVersion = ReadableOSVersionEnum.Windows95OSR2;
                                                    else
                                                        osVersion = ReadableOSVersionEnum.Windows95;
                                                    break;

                                                case 10:
                                                    if (csdVersion == "A")
                                                        osVersion = ReadableOSVersionEnum.Windows98SecondEdition;
                                                    else
                                                        osVersion = ReadableOSVersionEnum.Windows98;
                                                    break;

                                                case 90:
                                                    osVersion = ReadableOSVersionEnum.WindowsMe;
                                                    break;
                                            }
                                        }
                                        break;
                                    }
                                case PlatformID.Win32NT:
                                    {
                                        // Product type 1 is a workstation, 2 a domain controller
                                        // and 3 a server. That is why the switches below group 2
                                        // and 3 as the server editions.
                                        byte productType = osVersionInfo.wProductType;

                                        switch (majorVersion)
                                        {
                                            // Every major version 3 is reported as NT 3.51,
                                            // whatever the minor number.
                                            case 3:
                                                osVersion = ReadableOSVersionEnum.WindowsNT3_51;
                                                break;
                                            case 4:
                                                // A product type other than 1, 2 or 3 matches no
                                                // case here or in the switches below, leaving
                                                // osVersion null.
                                                switch (productType)
                                                {
                                                    case 1:
                                                        osVersion = ReadableOSVersionEnum.WindowsNT4_0;
                                                        break;
                                                    case 2:
                                                    case 3:
                                                        osVersion = ReadableOSVersionEnum.WindowsNT4_0Server;
                                                        break;
                                                }
                                                break;

                                            case 5:
                                                switch (minorVersion)
                                                {
                                                    case 0:
                                                        osVersion = ReadableOSVersionEnum.Windows2000;
                                                        break;
                                                    case 1:
                                                        osVersion = ReadableOSVersionEnum.WindowsXP;
                                                        break;
                                                    case 2:
                                                        // 5.2 as a workstation is reported as XP. 5.2 as a
                                                        // server or domain controller is Server 2003.
                                                        switch (productType)
                                                        {
                                                            case 1:
                                                                osVersion = ReadableOSVersionEnum.WindowsXP;
                                                                break;
                                                            case 2:
                                                            case 3:
                                                                osVersion = ReadableOSVersionEnum.WindowsServer2003;
                                                                break;
                                                        }
                                                        break;
                                                }
                                                break;

                                            case 6:
                                                switch (minorVersion)
                                                {
                                                    case 0:
                                                        switch (productType)
                                                        {
                                                            case 1:
                                                                osVersion = ReadableOSVersionEnum.WindowsVista;
                                                                break;
                                                            case 2:
                                                            case 3:
                                                                osVersion = ReadableOSVersionEnum.WindowsServer2008;
                                                                break;
                                                        }
                                                        break;
                                                    case 1:
                                                        switch (productType)
                                                        {
                                                            case 1:
                                                                osVersion = ReadableOSVersionEnum.WindowsSeven;
                                                                break;
                                                            case 2:
                                                            case 3:
                                                                osVersion = ReadableOSVersionEnum.WindowsServer2008R2;
                                                                break;
                                                        }
                                                        break;
                                                    case 2:
                                                        switch (productType)
                                                        {
                                                            case 1:
                                                                osVersion = ReadableOSVersionEnum.WindowsEight;
                                                                break;
                                                            case 2:
                                                            case 3:
                                                                osVersion = ReadableOSVersionEnum.WindowsEightServer;
                                                                break;
                                                        }
                                                        break;
                                                    case 3:
                                                        // 6.3 maps to the same members as 6.2, so 8.1-era
                                                        // systems are reported as WindowsEight or
                                                        // WindowsEightServer.
                                                        switch (productType)
                                                        {
                                                            case 1:
                                                                osVersion = ReadableOSVersionEnum.WindowsEight;
                                                                break;
                                                            case 2:
                                                            case 3:
                                                                osVersion = ReadableOSVersionEnum.WindowsEightServer;
                                                                break;
                                                        }
                                                        break;
                                                }
                                                break;

                                            // Reached when the runtime reports 10 directly, or
                                            // when the ProductName override above set majorVersion
                                            // to 10.
                                            case 10:
                                                osVersion = ReadableOSVersionEnum.WindowsTen;
                                                break;
                                        }
                                        break;
                                    }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                // Any case left unresolved reads as Unknown without being cached.
                return osVersion == null ? ReadableOSVersionEnum.Unknown : (ReadableOSVersionEnum)osVersion;
            }
        }

        private static bool IsWindows10()
        {
            // A missing value or a failed read returns "" and never null, so StartsWith always has
            // a string to test.
            if (RegistryRead("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "ProductName", "").StartsWith("Windows 10", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Splits the path, matches the first segment case-insensitively to a hive, and joins the
        /// rest back as the subkey path. For example, "HKEY_LOCAL_MACHINE\\SOFTWARE\\X" becomes
        /// LocalMachine plus "SOFTWARE\\X". An unknown hive, a path with no subkey part, or any
        /// exception gives "".
        /// </summary>
        private static string RegistryRead(string RegistryPath, string Field, string DefaultValue)
        {
            string Result = "";
            string PathSeparator = "";
            string Path = "";
            try
            {

                Microsoft.Win32.RegistryKey RegistryUsed = null;
                string[] PathArray = RegistryPath.Split('\\');

                if (PathArray.Length > 0)
                {
                    PathArray[0] = PathArray[0].ToUpper();
                    if (PathArray[0] == "HKEY_CLASSES_ROOT")
                        RegistryUsed = Microsoft.Win32.Registry.ClassesRoot;
                    else if (PathArray[0] == "HKEY_CURRENT_USER")
                        RegistryUsed = Microsoft.Win32.Registry.CurrentUser;
                    else if (PathArray[0] == "HKEY_LOCAL_MACHINE")
                        RegistryUsed = Microsoft.Win32.Registry.LocalMachine;
                    else if (PathArray[0] == "HKEY_USERS")
                        RegistryUsed = Microsoft.Win32.Registry.Users;
                    else if (PathArray[0] == "HKEY_CURRENT_CONFIG")
                        RegistryUsed = Microsoft.Win32.Registry.CurrentConfig;

                    if (RegistryUsed != null)
                    {
                        for (int i = 1; i < PathArray.Length; i++)
                        {
                            Path = Path + PathSeparator + PathArray[i];
                            PathSeparator = "\\";
                        }

                        if (Path != "")
                        {
                            // A missing subkey makes OpenSubKey return null, and GetValue then
                            // throws inside the try, giving "". DefaultValue applies only when the
                            // key exists but the value doesn't. A value that isn't a string fails
                            // the cast and also gives "".
                            RegistryUsed = RegistryUsed.OpenSubKey(Path);
                            Result = (string)RegistryUsed.GetValue(Field, DefaultValue);
                            RegistryUsed.Close();
                        }

                    }
                }

            }
            catch { }
            return Result;
        }

        /// <summary>
        /// Gets the Operating System Platform
        /// </summary>
        public static Platform OsPlatform
        {
            get
            {
                if (!osPlatform.HasValue)
                {
                    try
                    {
                        NativeCode.SYSTEM_INFO si = new NativeCode.SYSTEM_INFO();
                        // GetNativeSystemInfo from Windows XP on. Below that, GetSystemInfo reports
                        // the process's own view, which can differ from the native architecture
                        // under WOW64.
                        if (OsVersion >= ReadableOSVersionEnum.WindowsXP)
                            NativeCode.GetNativeSystemInfo(ref si);
                        else
                            NativeCode.GetSystemInfo(ref si);

                        // Both 64-bit architecture values map to X64. Any other value is cached as
                        // Unknown. An exception leaves osPlatform null, so a later read tries
                        // again.
                        switch ((NativeCode.ProcessorArchitecture)si.wProcessorArchitecture)
                        {
                            case NativeCode.ProcessorArchitecture.Intel64:
                            case NativeCode.ProcessorArchitecture.Amd64:
                                osPlatform = Platform.X64;
                                break;
                            case NativeCode.ProcessorArchitecture.Intel32:
                                osPlatform = Platform.X86;
                                break;
                            default:
                                osPlatform = Platform.Unknown;
                                break;
                        }
                    }
                    catch
                    { }
                }
                // Unknown is returned both for an unrecognised architecture and for a failed
                // lookup.
                return osPlatform == null ? Platform.Unknown : (Platform)osPlatform;
            }
        }

        /// <summary>
        /// Gets the System Virtualization
        /// </summary>
        public static SystemVirtualizationType SystemVirtualization
        {
            get
            {
                if (!systemVirtualization.HasValue)
                {
                    try
                    {
                        string sysmodel = GetSystemModel();
                        if (sysmodel != null)
                        {
                            // Lowercasing makes the matching case-insensitive. The tests run in
                            // order and the first substring found decides, so a model containing
                            // both "vmware" and "virtual machine" is reported as VMWare.
                            sysmodel = sysmodel.ToLower();
                            if (sysmodel.Contains("parallels"))
                                systemVirtualization = SystemVirtualizationType.Parallels;
                            else if (sysmodel.Contains("virtualbox"))
                                systemVirtualization = SystemVirtualizationType.VirtualBox;
                            else if (sysmodel.Contains("vmware"))
                                systemVirtualization = SystemVirtualizationType.VMWare;
                            else if (sysmodel.Contains("virtual machine"))
                                systemVirtualization = SystemVirtualizationType.MicrosoftVirtualPC;
                            else
                            {
                                systemVirtualization = SystemVirtualizationType.None;
                            }
                        }
                        else
                        {
                            // A null model, from no instances or from unreadable properties,
                            // counts as no virtualization and is cached.
                            systemVirtualization = SystemVirtualizationType.None;
                        }
                    }
                    catch
                    {
                        // Any failure, including a WMI exception thrown out of GetSystemModel, is
                        // cached as None, so the query is not repeated.
                        systemVirtualization = SystemVirtualizationType.None;
                    }

                }

                // Every branch above assigns a value before this point, so the cast from the
                // nullable has a value to read.
                return (SystemVirtualizationType)systemVirtualization;
            }
        }

        /// <summary>
        /// Returns true if the app is running on a virtual machine
        /// </summary>
        public static bool IsOnVirtualMachine
        {
            get
            {
                return SystemVirtualization != SystemVirtualizationType.None;
            }
        }

        /// <summary>
        /// Gets the system bios vendor
        /// </summary>
        public static string GetBIOSVendor()
        {
            // Returns the Manufacturer of the first BIOS instance whose property can be read.
            // Instances that throw are skipped, and null is returned when none succeed. Errors
            // from the query itself are not caught here and reach the caller.
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_BIOS"))
            using (ManagementObjectCollection results = searcher.Get())
            {
                foreach (ManagementObject bios in results)
                {
                    try
                    {
                        return bios.GetPropertyValue("Manufacturer").ToString();
                    }
                    catch { }
                }
            }
            return null;
        }

        /// <summary>
        /// Gets system model
        /// </summary>
        public static string GetSystemModel()
        {
            // Same pattern as GetBIOSVendor: the first readable Model wins, and null is returned
            // if none can be read. Query errors propagate to the caller.
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_ComputerSystem");
            foreach (ManagementObject computerSystem in searcher.Get())
            {
                try
                {
                    return computerSystem.GetPropertyValue("Model").ToString();
                }
                catch { }
            }
            return null;
        }

        /// <summary>
        /// Gets the Physical Memory of the OS.
        /// </summary>
        public static ulong GetTotalPhysicalMemory()
        {
            // Sums Capacity over every memory module. For example, two modules of 8589934592 bytes
            // give 17179869184. A module whose Capacity can't be converted is skipped and adds
            // nothing.
            ulong installedMem = 0;
            try
            {
                using (ManagementObjectSearcher moSys = new ManagementObjectSearcher("SELECT Capacity FROM Win32_PhysicalMemory"))
                using (ManagementObjectCollection moItems = moSys.Get())
                {
                    foreach (ManagementObject moItem in moItems)
                    {
                        try
                        {
                            installedMem += Convert.ToUInt64(moItem.Properties["Capacity"].Value);
                        }
                        catch { }
                    }
                }
            }
            catch { }

            // A total of zero, from no rows, unconvertible values or a failed query, switches to
            // the OS-reported total. That source can differ from the sum of module capacities.
            if (installedMem == 0)
            {
                NativeCode.MemoryStatus memStatus = new NativeCode.MemoryStatus();
                // Length must hold the struct size before the call, or GlobalMemoryStatusEx fails
                // and the method returns 0.
                memStatus.Length = (uint)Marshal.SizeOf(typeof(NativeCode.MemoryStatus));
                if (NativeCode.GlobalMemoryStatusEx(ref memStatus))
                    return memStatus.TotalPhysical;
                return 0;
            }
            return installedMem;
        }
    }
}
