using Microsoft.Win32;

namespace Common.WinInterop.Helpers
{
    public static class RegistryHelper
    {
        /// <summary>
        /// Null when the key is missing or cannot be opened.
        /// </summary>
        public static RegistryKey SafeOpenSubKey(RegistryKey root, string path, bool writable)
        {
            try
            {
                return root.OpenSubKey(path, writable);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The default value when the value is missing or cannot be read.
        /// </summary>
        public static object SafeGetValue(RegistryKey key, string name, object defaultValue, RegistryValueOptions options)
        {
            try
            {
                return key.GetValue(name, defaultValue, options);
            }
            catch
            {
                return defaultValue;
            }
        }
    }
}
