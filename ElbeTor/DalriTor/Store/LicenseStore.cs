using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Xml.Serialization;
using ElbeTor.AllaRo;
using ElbeTor.DalriTor.InternetHelper;
using ElbeTor.VelvoDor.Cryptography;
using ElbeTor.VelvoDor.SystemInfo;
using ElbeTor.VelvoDor.WinInterop;
using Newtonsoft.Json;

namespace ElbeTor.DalriTor.Store
{
    /// <summary>
    /// The licence received from the activation server, kept as a LicenseStoreData XML file beside
    /// the ValueStore files: Data is the licence JSON encrypted with the user's SID key, Hash the
    /// SHA-256 of that JSON and the SID. A file that fails the hash check reads as no licence.
    /// </summary>
    internal sealed class LicenseStore
    {
        private const string StoreVersion = "2";

        private static LicenseStore _current;
        public static LicenseStore Current
        {
            get
            {
                if (_current == null)
                {
                    _current = new LicenseStore();
                }
                return _current;
            }
        }

        private string FilePath
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    Path.Combine(AllaRoSettings.CompanyName, AllaRoSettings.ApplicationNameDirectory, "DM", "license.xml"));
            }
        }

        /// <summary>
        /// Returns the UTF-8 licence JSON, or null when there is no valid licence file.
        /// </summary>
        public byte[] LoadLicense()
        {
            try
            {
                if (!File.Exists(FilePath))
                    return null;
                LicenseStoreData data;
                using (var stream = File.OpenRead(FilePath))
                    data = (LicenseStoreData)new XmlSerializer(typeof(LicenseStoreData)).Deserialize(stream);
                if (data.Version != StoreVersion)
                    return null;
                var json = StreamHelper.ConvertToArray(Cryptor().Decrypt(StreamHelper.ConvertToMemoryStream(Convert.FromBase64String(data.Data))), true);
                return string.Equals(data.Hash, ComputeHash(json), StringComparison.OrdinalIgnoreCase) ? json : null;
            }
            catch (Exception e)
            {
                Trace.TraceError("Could not load license: " + e.Message);
                return null;
            }
        }

        public bool Save(LicenseData2 license)
        {
            try
            {
                var json = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(license));
                var data = new LicenseStoreData
                {
                    Version = StoreVersion,
                    Hash = ComputeHash(json),
                    Data = Convert.ToBase64String(StreamHelper.ConvertToArray(Cryptor().Encrypt(StreamHelper.ConvertToMemoryStream(json)), true))
                };
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                using (var stream = File.Create(FilePath))
                    new XmlSerializer(typeof(LicenseStoreData)).Serialize(stream, data);
                GrantFileAcess(FilePath);
                return true;
            }
            catch (Exception e)
            {
                Trace.TraceError("Could not save license: " + e.Message);
                return false;
            }
        }

        public void Remove()
        {
            File.Delete(FilePath);
        }

        /// <summary>
        /// A licence is bound to this machine: hash2 must be the SHA-256 (hex) of the machine id,
        /// the SID and the bundle id, the identifiers sent in the activation request.
        /// </summary>
        public bool VerifyIntegrity(string hash2)
        {
            var expected = Hex(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(UUIDHelper.Value + SIDHelper.Value + AllaRoSettings.ApplicationBundleId)));
            return string.Equals(hash2, expected, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Lets every local user read and write a store file written under the shared
        /// CommonApplicationData folder.
        /// </summary>
        public static void GrantFileAcess(string path)
        {
            try
            {
                var security = File.GetAccessControl(path);
                security.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null),
                    FileSystemRights.FullControl, AccessControlType.Allow));
                File.SetAccessControl(path, security);
            }
            catch (Exception e)
            {
                Trace.TraceWarning("Could not grant access to " + path + ": " + e.Message);
            }
        }

        private static EnhancedRijndaelCryptor Cryptor()
        {
            return new EnhancedRijndaelCryptor { Key = SIDHelper.Value.ToLower().Replace("-", "").Substring(0, 16) };
        }

        private static string ComputeHash(byte[] json)
        {
            return Hex(SHA256.Create().ComputeHash(json.Concat(Encoding.UTF8.GetBytes(SIDHelper.Value)).ToArray()));
        }

        private static string Hex(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", "").ToLower();
        }
    }
}
