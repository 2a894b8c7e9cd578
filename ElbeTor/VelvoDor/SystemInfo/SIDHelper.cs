/*
 * Keeps one identifier per user and application: a random GUID stored twice. One copy is a file
 * under CommonApplicationData\Company\App\DM, and the other is a binary value under
 * HKCU\SOFTWARE\App. Each copy holds the GUID followed by the 64-digit hex SHA-256 of the GUID
 * plus a fixed salt string, and a copy counts only if that hash matches. Value resolves the GUID
 * once per process under a lock. It reuses a valid copy, rewrites the other copy when the two
 * disagree, and otherwise creates and saves a new GUID. Storage failures are traced instead of
 * thrown.
 */
namespace ElbeTor.VelvoDor.SystemInfo
{
    using System;
    using System.Linq;
    using System.Text;
    using System.IO;
    using System.Security.AccessControl;
    using System.Security.Principal;
    using Microsoft.Win32;
    using System.Diagnostics;

    using System.Security.Cryptography;
    using System.Runtime.InteropServices;

    internal class SIDHelper
    {
        /// <summary>
        /// File name of the wrapped identifier inside the folder built by GetFilePath.
        /// </summary>
        private const string fileName = "SID.info";
        /// <summary>
        /// Name of the REG_BINARY value holding the wrapped identifier under HKCU\SOFTWARE\AppName.
        /// </summary>
        private const string valueName = "SID";

        /// <summary>
        /// Read once during static initialisation. AppName appears in both the folder path and the
        /// registry key path, so the two copies stay paired.
        /// </summary>
        static string AppName = ElbeTor.AllaRo.AllaRoSettings.ApplicationNameDirectory;
        static string AppCompany = ElbeTor.AllaRo.AllaRoSettings.CompanyName;

        /// <summary>
        /// Serialises the first resolution, so concurrent first callers don't each create and save
        /// a different GUID.
        /// </summary>
        static object locObj = new object();
        static string _value = null;
        public static string Value
        {
            get
            {
                lock (locObj)
                {
                    if (!string.IsNullOrEmpty(_value))
                    {
                        return _value;                        
                    }
                    _value = GetRandomGuid();
                    return _value;
                }
            }
        }

        private static string GetFilePath()
        {
            string baseFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // The three-argument Combine gives Company\App\DM. If creating the folder fails, the
            // failure is only traced, and the later file write fails and is traced in turn.
            string filePath = Path.Combine(baseFolder, Path.Combine(AppCompany, AppName, "DM"));
            if (!Directory.Exists(filePath))
            {
                try
                {
                    Directory.CreateDirectory(filePath);
                }
                catch
                {
                    Trace.TraceError("Could not create DM folder");
                }
            }            
            return Path.Combine(filePath, fileName);
        }

        private static string GetRandomGuid()
        {
            string result = String.Empty;
            // SIDExists is true when either copy is present, even if its content later proves
            // invalid.
            if (!SIDExists())
            {
                result = CreateNew();
            }
            else
            {
                string GuidFromFile = GetGuidFromFile();
                string GuidFromRegistry = GetGuidFromRegistry();
                // If the file exists but can't be read and the registry has no value, both sides
                // are null and compare equal. IsSIDValid(null) is then false, so a new GUID is
                // created.
                if (GuidFromFile == GuidFromRegistry)
                {
                    if (IsSIDValid(GuidFromFile))
                        return ExtractSID(GuidFromFile);
                    result = CreateNew();
                }
                else
                {
                    // When the copies differ, a valid file copy wins and overwrites the registry
                    // copy. The registry copy is used only if the file copy is invalid.
                    if (IsSIDValid(GuidFromFile))
                    {
                        string SID = ExtractSID(GuidFromFile);
                        SaveSIDToRegistry(SID);
                        return SID;
                    }
                    else
                        if (IsSIDValid(GuidFromRegistry))
                        {
                            string SID = ExtractSID(GuidFromRegistry);
                            SaveSIDToFile(SID);
                            return SID;
                        }
                        else
                            result = CreateNew();
                }
            }
            return result;
        }

        private static string CreateNew()
        {
            // Only the bare GUID is returned and cached. Each save adds its own hash suffix.
            string NewSID = Guid.NewGuid().ToString();
            SaveSIDToFile(NewSID);
            SaveSIDToRegistry(NewSID);
            return NewSID;
        }

        private static bool SIDExists()
        {
            if (File.Exists(GetFilePath()) || !String.IsNullOrEmpty(GetGuidFromRegistry()))
                return true;
            return false;
        }

        private static string GetGuidFromFile()
        {
            string guid = null;
            string path = GetFilePath();
            try
            {
                guid = Encoding.UTF8.GetString(File.ReadAllBytes(path));
            }
            catch
            {
                Trace.TraceError("Could not load SID");
            }
            return guid;
        }
        
        private static string GetGuidFromRegistry()
        {
            string guid = null;
            RegistryKey rKey = null;
            try
            {
                // Opening for write, with a create fallback, means even this read creates
                // HKCU\SOFTWARE\AppName when it is absent.
                rKey = Registry.CurrentUser.OpenSubKey(String.Format(@"SOFTWARE\{0}", AppName), true) ?? Registry.CurrentUser.CreateSubKey(String.Format(@"SOFTWARE\{0}", AppName));
                if (rKey != null)
                {
                    if (!rKey.GetValueNames().Contains(valueName))
                        return null;
                    object val = rKey.GetValue(valueName);
                    if (val != null)
                    {
                        try
                        {
                            // The value is expected to be REG_BINARY. Any other kind makes "val as
                            // byte[]" null, GetString then throws, and the catch turns the result
                            // into null.
                            guid = System.Text.Encoding.UTF8.GetString(val as byte[]);
                        }
                        catch
                        {
                            guid = null;
                        }

                    }
                }
            }
            catch 
            {
            }
            finally 
            {
                if (rKey != null)
                    rKey.Close();
            }
            return guid;
        }       

        private static bool IsSIDValid(string SID)
        {
            if (String.IsNullOrEmpty(SID))
                return false;
            // The last 64 characters are the hex digest (32 bytes, two digits each), so there must
            // be at least one character of payload before them. A 36-character GUID plus its
            // digest is 100 characters.
            if (SID.Length <= 64)
                return false;

            string _SID = SID.Substring(0, SID.Length - 64);
            string _SIDHash = SID.Substring(SID.Length - 64);
            // ASCIIEncoding.UTF8 is the inherited static Encoding.UTF8, so this is UTF-8 and
            // matches the encoding WrapSID uses.
            byte[] tmpSource = ASCIIEncoding.UTF8.GetBytes(_SID + "SID_SALT_PLACEHOLDER");
            byte[] tmpHash = SHA256.Create().ComputeHash(tmpSource);
            StringBuilder myBuilder = new StringBuilder();
            for (int i = 0; i < tmpHash.Length; i++)
            {
                // "x2" produces lowercase digits, so a digest stored in uppercase fails the
                // ordinal comparison below.
                myBuilder.Append(tmpHash[i].ToString("x2"));
            }
            if (_SIDHash != myBuilder.ToString())
                return false;

            return true;
        }

        private static string ExtractSID(string SID)
        {
            // Callers use this only after IsSIDValid has passed. On a string of 64 characters or
            // fewer, Substring would throw.
            return SID.Substring(0, SID.Length - 64);
        }

        private static string WrapSID(string SID)
        {
            // The salt and the hex formatting must stay identical to IsSIDValid, or every saved
            // copy will fail validation on the next run.
            byte[] tmpSource = ASCIIEncoding.UTF8.GetBytes(SID + "SID_SALT_PLACEHOLDER");
            byte[] tmpHash = SHA256.Create().ComputeHash(tmpSource);
            StringBuilder myBuilder = new StringBuilder();
            for (int i = 0; i < tmpHash.Length; i++)
            {
                myBuilder.Append(tmpHash[i].ToString("x2"));
            }
            return SID + myBuilder.ToString();
        }

        private static void SaveSIDToFile(string SID)
        {
            try
            {
                string SIDWrapped = WrapSID(SID);
                // The file is overwritten whole with the UTF-8 bytes of the GUID plus its digest.
                File.WriteAllBytes(GetFilePath(), Encoding.UTF8.GetBytes(SIDWrapped));
            }
            catch
            { 
                Trace.TraceError("Could not create SID file");
            }
        }

        private static void SaveSIDToRegistry(string SID)
        {
            // Wrapping happens before the try, so the stored form matches the file copy byte for
            // byte.
            string SIDWrapped = WrapSID(SID);
            RegistryKey rKey = null;
            try
            {
                rKey = Registry.CurrentUser.OpenSubKey(String.Format(@"SOFTWARE\{0}", AppName), true) ?? Registry.CurrentUser.CreateSubKey(String.Format(@"SOFTWARE\{0}", AppName));
                if (rKey != null)
                    rKey.SetValue(valueName, Encoding.UTF8.GetBytes(SIDWrapped), RegistryValueKind.Binary);
            }
            catch
            {
                Trace.TraceError("Could not save SID to Registry");
            }
            finally
            {
                if (rKey != null)
                    rKey.Close();
            }
        }
    }
}
