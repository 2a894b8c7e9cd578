/*
 * Keeps a per-user identifier for this machine, made once as a GUID and stored in two copies: a
 * file under local application data and a binary value under a current-user registry key. Each
 * copy holds the identifier followed by a checksum, an MD5 digest of the identifier plus a table
 * suffix, and a copy counts only if that checksum matches. MachineSid locks, loads once and
 * caches. LoadOrCreateSid uses the copies when they agree, uses one good copy to rewrite the
 * other, and otherwise makes a new identifier and writes both. Storage failures are only printed
 * to the console.
 */
using System;
using System.Security.Cryptography;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Win32;

#pragma warning disable CS1591,CS1573,CS0419,CS1570,CS1584,CS1658

namespace App
{
    internal class MachineIdentity
    {
        private const string SidFileName = "\x0053\x0049\x0044\x002E\x0069\x006E\x0066\x006F"; // "SID.info"
        private const string SidValueName = "\x0053\x0049\x0044"; // "SID"

        public MachineIdentity()
        {
        }

        /// <summary>
        /// Read once when the class initializes; both name the per-user folder, and productName
        /// also fills the registry key path format.
        /// </summary>
        private static string productName = Holder1482.Get();
        private static string vendorName = RegionSwatch.Get();
        /// <summary>
        /// Guards cachedSid so that concurrent first reads run LoadOrCreateSid only once.
        /// </summary>
        private static object syncRoot = new object();
        /// <summary>
        /// Empty means not yet loaded. LoadOrCreateSid never returns empty, since each path yields
        /// a GUID or the prefix of a value longer than 32 characters, so the cache is filled after
        /// the first call.
        /// </summary>
        private static string cachedSid = string.Empty;

        public static string MachineSid
        {
            get
            {
                lock (syncRoot)
                {
                    if (!string.IsNullOrEmpty(cachedSid))
                        return cachedSid;
                    cachedSid = LoadOrCreateSid();
                    return cachedSid;
                }
            }
        }

        /// <summary>
        /// Builds LocalApplicationData, then vendor, product and a table subfolder, then the file
        /// name, creating the folder on each call if needed. If creation fails, the path is still
        /// returned, so the later read or write fails and is caught there.
        /// </summary>
        private static string GetSidFilePath()
        {
            var folder =
                Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    Path.Combine(vendorName, productName, StringTable.Get(8383)));

            if (!Directory.Exists(folder))
            {
                try
                {
                    Directory.CreateDirectory(folder);
                }
                catch
                {
                    Console.WriteLine(StringTable.Get(32));
                }
            }

            return Path.Combine(folder, StringTable.Get(8388));
        }


        /// <summary>
        /// Example: the file holds a valid value and the registry copy is empty. The strings
        /// differ, the file passes IsValid, and its identifier is written to the registry with a
        /// new checksum. The mirror case repairs the file.
        /// </summary>
        private static string LoadOrCreateSid()
        {
            var sid = string.Empty;
            if (SidExists() == false)
            {
                sid = CreateSid();
            }
            else
            {
                var fileSid = ReadSidFromFile();
                var registrySid = ReadSidFromRegistry();

                // Equal copies include both being empty, such as an empty file and no registry
                // value; that fails IsValid and a new identifier is made.
                if (string.Equals(fileSid, registrySid))
                {
                    if (IsValid(fileSid))
                        return GetPayload(fileSid);
                    sid = CreateSid();
                }
                else if (IsValid(fileSid))
                {
                    var fromFile = GetPayload(fileSid);
                    WriteSidToRegistry(fromFile);
                    return fromFile;
                }
                else if (IsValid(registrySid))
                {
                    var fromRegistry = GetPayload(registrySid);
                    WriteSidToFile(fromRegistry);
                    return fromRegistry;
                }
                else
                {
                    sid = CreateSid();
                }
            }

            return sid;
        }

        /// <summary>
        /// Write failures are only logged, so the GUID is returned even if neither copy was saved,
        /// and a later process would then make another.
        /// </summary>
        private static string CreateSid()
        {
            var newSid = Guid.NewGuid().ToString();
            WriteSidToFile(newSid);
            WriteSidToRegistry(newSid);

            return newSid;
        }

        /// <summary>
        /// Reading the registry here opens the current-user key, creating it when missing, so this
        /// check alone can leave an empty key behind.
        /// </summary>
        private static bool SidExists()
        {
            return File.Exists(GetSidFilePath()) || !string.IsNullOrEmpty(ReadSidFromRegistry()) ? true : false;
        }

        private static string ReadSidFromFile()
        {
            var sid = string.Empty;
            var path = GetSidFilePath();

            try
            {
                var bytes = File.ReadAllBytes(path);
                sid = System.Text.Encoding.ASCII.GetString(bytes);
            }
            catch
            {
                Console.WriteLine(StringTable.Get(8405));
            }

            return sid;
        }

        private static string ReadSidFromRegistry()
        {
            var sid = string.Empty;
            RegistryKey key = null;

            try
            {
                // Opened writable, or created if absent, so even a read leaves the key in place.
                key = Registry.CurrentUser.OpenSubKey(string.Format(StringTable.Get(2724), productName), true) ?? Registry.CurrentUser.CreateSubKey(string.Format(StringTable.Get(2724), productName));

                if (key != null)
                {
                    // Checking the name list first returns empty without calling GetValue for a
                    // missing value.
                    if (!key.GetValueNames().Contains(StringTable.Get(8442)))
                        return sid;

                    var value = key.GetValue(StringTable.Get(8442));

                    if (value != null)
                    {
                        try
                        {
                            // A value that is not binary makes the cast give null. GetString then
                            // throws ArgumentNullException, and the catch turns that into an empty
                            // string.
                            var bytes = value as byte[];
                            sid = Encoding.ASCII.GetString(bytes);
                        }
                        catch
                        {
                            sid = string.Empty;
                        }
                    }
                }
            }
            catch
            {
            }
            finally
            {
                if (key != null)
                    key.Close();
            }

            return sid;
        }

        /// <summary>
        /// Anything of 32 characters or fewer has no identifier part before the checksum and is
        /// rejected.
        /// </summary>
        private static bool IsValid(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            if (value.Length <= 32)
                return false;

            var payload = value.Substring(0, value.Length - 32);
            var checksum = value.Substring(value.Length - 32);

            // Recomputes the digest exactly as AppendChecksum does, formatting each byte with a
            // table format string, and checks it against the trailing 32 characters.
            var data = Encoding.ASCII.GetBytes(payload + StringTable.Get(8449));
            var hash = MD5.Create().ComputeHash(data);

            var builder = new StringBuilder();
            for (var i = 0; i < hash.Length; i++)
                builder.Append(hash[i].ToString(StringTable.Get(6435)));

            return checksum.EndsWith(builder.ToString()) ? true : false;
        }


        /// <summary>
        /// Called only after IsValid succeeds, which ensures the length is over 32; shorter input
        /// would make Substring throw.
        /// </summary>
        private static string GetPayload(string value)
        {
            return value.Substring(0, value.Length - 32);
        }

        /// <summary>
        /// For a 36-character GUID, the stored string is the GUID followed by the digest text;
        /// IsValid and GetPayload later split it at Length - 32.
        /// </summary>
        private static string AppendChecksum(string value)
        {
            var data = Encoding.ASCII.GetBytes(value + StringTable.Get(8449));
            var hash = MD5.Create().ComputeHash(data);

            var builder = new StringBuilder();
            for (var i = 0; i < hash.Length; i++)
                builder.Append(hash[i].ToString(StringTable.Get(6435)));

            return value + builder.ToString();
        }


        private static void WriteSidToFile(string value)
        {
            try
            {
                string stored = AppendChecksum(value);
                File.WriteAllBytes(GetSidFilePath(), System.Text.Encoding.ASCII.GetBytes(stored));
            }
            catch
            {
                Console.WriteLine(StringTable.Get(8490));
            }
        }

        private static void WriteSidToRegistry(string value)
        {
            // Stored as Binary bytes, the only kind the byte[] cast in ReadSidFromRegistry
            // accepts.
            var stored = AppendChecksum(value);
            RegistryKey key = null;

            try
            {
                key = Registry.CurrentUser.OpenSubKey(string.Format(StringTable.Get(2724), productName), true) ?? Registry.CurrentUser.CreateSubKey(string.Format(StringTable.Get(2724), productName));

                if (key != null)
                    key.SetValue(StringTable.Get(8442), System.Text.Encoding.ASCII.GetBytes(stored), RegistryValueKind.Binary);
            }
            catch
            {
                Console.WriteLine(StringTable.Get(8541));
            }
            finally
            {
                if (key != null)
                    key.Close();
            }
        }
    }
}
