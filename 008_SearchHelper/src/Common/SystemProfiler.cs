using System;

namespace Common
{
    /// <summary>
    /// Facts about the running system.
    /// </summary>
    public static class SystemProfiler
    {
        /// <summary>
        /// The Windows release, numbered in release order: 10 XP, 12 Vista, 14 Windows 7,
        /// 16 Windows 8, 18 Windows 10; 0 when unknown or not Windows.
        /// </summary>
        public static int OsVersion
        {
            get
            {
                OperatingSystem os = Environment.OSVersion;

                if (os.Platform != PlatformID.Win32NT)
                    return 0;

                switch (os.Version.Major * 10 + Math.Min(os.Version.Minor, 9))
                {
                    case 50: return 9;
                    case 51: return 10;
                    case 52: return 11;
                    case 60: return 12;
                    case 61: return 14;
                    case 62:
                    case 63: return 16;
                    default: return os.Version.Major >= 10 ? 18 : 0;
                }
            }
        }
    }
}
