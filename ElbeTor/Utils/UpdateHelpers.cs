using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using System.Text;
using ElbeTor.AllaRo;

namespace ElbeTor.Utils
{
    internal static class StreamHelpers
    {
        /// <summary>
        /// Reads the stream as text; a null encoding means UTF-8, rewind starts from the beginning.
        /// </summary>
        public static string ReadToEnd(Stream stream, Encoding encoding, bool rewind)
        {
            if (rewind && stream.CanSeek)
                stream.Position = 0;
            using (var reader = new StreamReader(stream, encoding ?? Encoding.UTF8))
                return reader.ReadToEnd();
        }
    }

    internal static class ConstString
    {
        public const string INFO_PATH = "Updates";
        public const string FILE_NAME_SEPARATOR = "_";
        public const string GUID_SEPARATOR = "-";
        public const string INSTALL_MSI_EXCEPTION = "Could not start the update installer: ";
    }

    /// <summary>
    /// The application's folder under the user's roaming AppData: Company\Application.
    /// </summary>
    internal static class AppDataLocation
    {
        public static string CombinePath(string name, bool create = false)
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                AllaRoSettings.CompanyName, AllaRoSettings.ApplicationName, name);
            if (create && !Directory.Exists(path))
                Directory.CreateDirectory(path);
            return path;
        }
    }

    internal static class MiroTraTrackingUtils
    {
        public static void TrackCustomError(string message)
        {
            Trace.TraceError(message);
        }
    }

    internal static class LocalDataManager
    {
        /// <summary>
        /// What the update needs to know about the local user: "IsGuest" is "true" for the guest account.
        /// </summary>
        public static IDictionary<string, string> GetUpdateData()
        {
            using (var identity = WindowsIdentity.GetCurrent())
                return new Dictionary<string, string> { { "IsGuest", identity.IsGuest ? "true" : "false" } };
        }
    }
}
