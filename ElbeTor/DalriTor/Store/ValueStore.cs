/*
 * Keeps small string values, read back as text or as integer counters, in two copies: a file under
 * CommonApplicationData and a binary value under HKCU Software\{AppName}\DM. SaveData hides the
 * key and value characters at fixed positions in a 492-character record of random hex filler. It
 * stores both lengths at positions 1–4, writes a SHA-256 of the first 120 bytes as hex at 360 and
 * encrypts the record with a key taken from SIDHelper.Value. LoadData checks both copies with
 * IsValid, decodes one with ProcessBytes and rewrites the other copy when they differ. A shared
 * instance comes from Current.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Security.Cryptography;
using ElbeTor.VelvoDor.Cryptography;
using ElbeTor.VelvoDor.WinInterop;
using ElbeTor.VelvoDor.SystemInfo;
using Microsoft.Win32;
using System.Linq;
using System.Text;
using System.Globalization;
using ElbeTor.AllaRo;

namespace ElbeTor.DalriTor.Store
{
    internal sealed class ValueStore
    {
        #region Fields
        /// <summary>
        /// AppName names the registry path Software\{AppName}\DM. Together with AppCompany it also
        /// names the folder AppCompany\AppName\DM under CommonApplicationData. Changing either one
        /// means values written under the old names are no longer found.
        /// </summary>
        public string AppName = AllaRoSettings.ApplicationNameDirectory;
        string AppCompany = AllaRoSettings.CompanyName;

        /// <summary>
        /// Entry i is the record position of the key's i-th character. With 64 entries, a key
        /// longer than 64 characters throws in SaveData, which then returns false. The smallest
        /// entry is 5, so positions 0–4 keep the filler and the lengths. The largest is 209, which
        /// stays below the hash at 360.
        /// </summary>
        private readonly byte[] keyIndices =
            new byte[]
            {
                5, 11, 17, 24, 26,
                31, 45, 51, 53, 62,
                73, 77, 84, 89, 95,
                98, 102, 111, 119, 121,
                123, 125, 127, 129, 131,
                133, 135, 137, 139, 141,
                143, 144, 147, 149, 151,
                153, 155, 157, 159, 161,
                164, 165, 167, 169, 171,
                173, 175, 177, 180, 181,
                183, 185, 187, 189, 191,
                193, 195, 197, 199, 201,
                203, 205, 207, 209
            };

        /// <summary>
        /// Entry i is the record position of the value's i-th character, again capping the length
        /// at 64. SaveData and ProcessBytes must use the same tables. Changing an entry leaves old
        /// records passing IsValid, since the hash covers stored bytes rather than positions, but
        /// they would decode to the wrong characters.
        /// </summary>
        private readonly byte[] valueIndices = 
            new byte[]
                {
                    6, 12, 18, 25, 27,
                    32, 46, 52, 54, 63,
                    74, 78, 85, 90, 96,
                    99, 103, 112, 118, 120,
                    122, 124, 126, 128, 130,
                    132, 134, 136, 138, 140,
                    142, 145, 146, 148, 150,
                    152, 154, 156, 158, 160,
                    162, 163, 166, 168, 170,
                    172, 174, 176, 178, 179,
                    182, 184, 186, 188, 190,
                    192, 194, 196, 198, 200,
                    202, 204, 206, 208
                };

        private DESCryptoServiceProvider des = new DESCryptoServiceProvider();

        private byte[] key = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        private byte[] iv = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        #endregion


        #region Public
        /// <summary>
        /// Adds value to the stored integer and saves the sum, returning the key and the new total.
        /// For example, a stored "3" with value 2 saves "5" and returns (key, 5). A missing or
        /// invalid record reads as "Empty", so the count starts at value itself.
        /// </summary>
        public Tuple<string,int> IncrementValue(string key, int value)
        {
            var tLoaded = this.LoadData(key);

            if (tLoaded.Item1 != "Empty")
            {
                int   valueInt;
                if (int.TryParse(tLoaded.Item2, out valueInt))
                {
                    valueInt += value;
                    if (this.SaveData(key, valueInt.ToString(), true))
                    {
                        return new Tuple<string, int>(key, valueInt);
                    }
                }
            }
            else
            {
                if (this.SaveData(key, value.ToString(), true))
                {
                    return new Tuple<string, int>(key, value);
                }
            }

            // Returned when the stored text is not an integer or when SaveData fails.
            return new Tuple<string, int>("-1", -1);
        }

        /// <summary>
        /// Builds, encrypts and writes one record; any exception on the way makes it return false.
        /// With rewrite false, an existing file is left as it was while the registry copy is still
        /// replaced. The copies can then differ until LoadData reconciles them.
        /// </summary>
        public bool SaveData(string key, string value, bool rewrite = false)
        {
            try
            {
                var fileKey = this.GenerateKeyForFile(key);
                var registryKey = this.GenerateKey(key);

                // 246 random bytes become 492 uppercase hex characters, whose UTF-8 form is
                // exactly the 492 bytes IsValid requires. Every position not overwritten below
                // stays random filler.
                var buffer = new byte[246];
                new Random().NextBytes(buffer);
                string randomHex = "";
                foreach (byte item in buffer)
                {
                    randomHex = randomHex + item.ToString("X2");
                }

                byte[] hexStrToArr = UTF8Encoding.UTF8.GetBytes(randomHex);

                // A length is written as two hex digits, so 12 becomes "0C". Lengths above 64
                // never reach storage because the index loops below throw first.
                string keyLengthHex = key.Length.ToString("X2");
                string valLengthHex = value.Length.ToString("X2");

                // Positions 1–2 hold the value length and 3–4 the key length; position 0 stays
                // filler.
                hexStrToArr[1] = (byte)valLengthHex[0];
                hexStrToArr[2] = (byte)valLengthHex[1];

                hexStrToArr[3] = (byte)keyLengthHex[0];
                hexStrToArr[4] = (byte)keyLengthHex[1];

                // Each character is stored as its low byte, which ProcessBytes reads back with a
                // char cast.
                for (int i = 0; i < key.Length; i++)
                {
                    hexStrToArr[keyIndices[i]] = (byte)key[i];
                }

                for (int i = 0; i < value.Length; i++)
                {
                    hexStrToArr[valueIndices[i]] = (byte)value[i];
                }

                // The hash covers only bytes 0–119: the two lengths and the characters stored at
                // indices below 120.
                byte[] hash = SHA256.Create().ComputeHash(hexStrToArr, 0, 120);
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hash.Length; i++)
                {
                    sb.Append(hash[i].ToString("x2"));
                }
                string hashHex = sb.ToString();
                var hashHexBytes = Encoding.UTF8.GetBytes(hashHex);

                // The 32-byte hash as lowercase hex is 64 characters, written at positions
                // 360–423.
                for (int i = 0; i < hashHexBytes.Length; i++)
                {
                    hexStrToArr[360 + i] = hashHexBytes[i];
                }

                string record = Encoding.UTF8.GetString(hexStrToArr); 

                // The shared cryptor's key is set before every use to the first 16 characters of
                // the lowercased, hyphen-free SIDHelper.Value. A record therefore decrypts only
                // where that value yields the same 16 characters.
                EnhancedRijndaelCryptor.DefaultCryptor.Key =
                    SIDHelper.Value.ToLower().Replace("-", "").Substring(0, 16);

                var encryptedHEXChars = EnhancedRijndaelCryptor.DefaultCryptor.Encrypt(StreamHelper.ConvertToMemoryStream(record,null));

                var bytesToStore = StreamHelper.ConvertToArray(encryptedHEXChars, true); 

                // The same encrypted bytes go to both the file and the registry, so identical
                // copies compare equal byte for byte in LoadData.
                this.SaveBytes(bytesToStore, registryKey, fileKey, rewrite);

                return true;
            }
            catch (Exception)
            {
                return false;
            }

        }

        /// <summary>
        /// Returns (key, value) from whichever copy passes IsValid and rewrites the other copy from
        /// it. It returns ("Empty", "Empty") when no valid copy exists.
        /// </summary>
        public Tuple<string, string> LoadData(string key)
        {
            var fileKey = this.GenerateKeyForFile(key);
            var registryKey = this.GenerateKey(key);

            byte[] fileBytes = null;
            byte[] regBytes = null;

            bool fileKeyExists = false;
            bool regKeyExists = false;

            if (File.Exists(this.GetFilePath(fileKey)))
            {
                using (var fs = new FileStream(this.GetFilePath(fileKey), FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    fileKeyExists = true;
                    fileBytes = new byte[fs.Length];
                    fs.Read(fileBytes, 0, fileBytes.Length);
                }
            }

            regBytes = this.ReadBytesFromRegistry(registryKey);

            if (regBytes != null)
            {
                regKeyExists = true;
            }

            // case1 : compare both. if they are two same , no problem . if they are different.

            if (fileKeyExists & regKeyExists)
            {
                // Compare fileBytes with regBytes.
                bool countEquals = fileBytes.Length == regBytes.Length;
                // Every byte is compared; the result is true only when the lengths also match.
                bool contentEquals = true;

                // If the count equals , then iterate both items.
                if (countEquals)
                {
                    for (int i = 0; i < fileBytes.Length; i++)
                    {
                        contentEquals &= regBytes[i] == fileBytes[i];
                    }
                }

                // Identical copies are checked once and neither is rewritten.
                if (contentEquals && countEquals)
                {
                    return this.IsValid(fileBytes) ? this.ProcessBytes(fileBytes) : new Tuple<string, string>("Empty", "Empty");
                }

                // contents are diff. 

                if (this.IsValid(fileBytes))
                {
                    // its valid file that means its not a tempered file. just replace.
                    // copy that data to registry.
                    this.SaveBytesToRegistry(registryKey, fileBytes);
                    // When the copies differ and both are valid, the file wins and overwrites the
                    // registry value.
                    return this.ProcessBytes(fileBytes);
                }

                // if its not valid its a tempered file. use registry data.
                // adjut the file data to match registry data.

                if (this.IsValid(regBytes))
                {
                    // A valid registry copy overwrites an invalid file, with rewrite true so the
                    // existing file is replaced.
                    this.SaveBytesToFile(regBytes, fileKey, true);
                    return this.ProcessBytes(regBytes);
                }

                // Both copies invalid: neither is repaired.
                return new Tuple<string, string>("Empty", "Empty");


            }

            // Only the registry copy exists: if valid, it recreates the missing file.
            if (regKeyExists)
            {
                if (this.IsValid(regBytes))
                {
                    this.SaveBytesToFile(regBytes, fileKey, true);
                    return this.ProcessBytes(regBytes);
                }

                return new Tuple<string, string>("Empty", "Empty");
            }

            // Only the file exists: if valid, it recreates the registry value.
            if (fileKeyExists)
            {
                if (this.IsValid(fileBytes))
                {
                    this.SaveBytesToRegistry(registryKey, fileBytes);
                    return this.ProcessBytes(fileBytes);
                }

                return new Tuple<string, string>("Empty", "Empty");
            }


            return new Tuple<string, string>("Empty", "Empty");

        }

        /// <summary>
        /// Removes both copies of key; false on any exception.
        /// </summary>
        public bool RemoveData(string key)
        {
            // File.Delete does not throw for a missing file, and DeleteValue with false ignores a
            // missing value. Removing a key that was never stored therefore still returns true.
            try
            {
                File.Delete(this.GetFilePath(this.GenerateKeyForFile(key)));
                using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(string.Format("Software\\{0}\\DM", AppName), true))
                {
                    if (rk != null)
                        rk.DeleteValue(this.GenerateKey(key), false);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion

        #region Save , Load
        /// <summary>
        /// rewrite only affects the file; the registry value is always overwritten.
        /// </summary>
        private void SaveBytes(byte[] byteArr, string RegistryName, string FileName, bool rewrite = false)
        {
            this.SaveBytesToFile(byteArr, FileName, rewrite);
            this.SaveBytesToRegistry(RegistryName, byteArr);
        }
        private void SaveBytesToFile(byte[] byteArr, string FileName, bool rewrite = false)
        {
            // Without rewrite, an existing file is kept unchanged.
            if (!File.Exists(this.GetFilePath(FileName)) || rewrite)
            {
                try
                {
                    var path = this.GetFilePath(FileName);
                    File.WriteAllBytes(path, byteArr);

                    LicenseStore.GrantFileAcess(path);
                }
                catch
                {
                    // Write failures and failures of the access call are only traced, so SaveData
                    // still reports success.
                    Trace.TraceError("Could not save trial information file");
                }

            }
        }
        /// <summary>
        /// Creates the DM subkey when it is missing. Creation and write failures are traced rather
        /// than thrown.
        /// </summary>
        private void SaveBytesToRegistry(string valueName, byte[] byteArr)
        {
            RegistryKey rk = Registry.CurrentUser.OpenSubKey(string.Format("Software\\{0}\\DM", AppName), true);
            if (rk == null)
            {
                try
                {
                    rk = Registry.CurrentUser.CreateSubKey(string.Format("Software\\{0}\\DM", AppName));
                }
                catch
                {
                    Trace.TraceError("Could not create registry key");
                }
            }

            if (rk != null)
            {
                try
                {
                    rk.SetValue(valueName, byteArr, RegistryValueKind.Binary);
                }
                catch
                {
                    Trace.TraceError("Could not save trial information key");
                }
                finally
                {
                    // Close runs in finally so the key handle is released even when SetValue
                    // fails.
                    rk.Close();
                }

            }
        }
        /// <summary>
        /// Returns null when the subkey or the value is missing, or when the value is not binary;
        /// LoadData treats null as an absent copy.
        /// </summary>
        private byte[] ReadBytesFromRegistry(string valueName)
        {
            RegistryKey rk = Registry.CurrentUser.OpenSubKey(string.Format("Software\\{0}\\DM", AppName), true);
            if (rk == null)
            {
                return null;
            }

            byte[] ret = rk.GetValue(valueName, null) as byte[];
            rk.Close();
            return ret;
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Reads two hex digits at a time into one character, so "A1" becomes the character with
        /// code 0xA1. A trailing odd digit is ignored, and non-hex text throws.
        /// </summary>
        private string HexString2Ascii(string hexString)
        {
            StringBuilder sb = new StringBuilder(200000);
            for (int i = 0; i <= hexString.Length - 2; i += 2)
            {
                sb.Append(Convert.ToString(Convert.ToChar(Int32.Parse(hexString.Substring(i, 2), System.Globalization.NumberStyles.HexNumber))));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Writes each character as two uppercase hex digits, so "AB" becomes "4142".
        /// Convert.ToByte throws for a character above 255.
        /// </summary>
        private string AsciiString2Hex(string asciiString)
        {
            StringBuilder sb = new StringBuilder(200000);
            for (int i = 0; i < asciiString.Length; i++)
            {
                byte thebyte = Convert.ToByte(asciiString[i]);
                sb.Append(thebyte.ToString("X2"));
            }
            return sb.ToString();
        }


        /// <summary>
        /// Creates the folder on every call where it is missing. A creation failure is traced and
        /// the path is still returned.
        /// </summary>
        private string GetFilePath(string FileName)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Path.Combine(this.AppCompany, this.AppName, "DM"));
            if (!Directory.Exists(folder))
            {
                try
                {
                    Directory.CreateDirectory(folder);
                }
                catch
                {
                    Trace.TraceError("Could not create DM folder");
                }
            }

            return Path.Combine(folder, FileName);
        }
        /// <summary>
        /// The MD5 of the key's UTF-16 bytes is turned into a Guid string. GenerateKey hashes UTF-8
        /// bytes instead, so one key yields different file and registry names, each the same on
        /// every call.
        /// </summary>
        private string GenerateKeyForFile(string key)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.Unicode.GetBytes(key));

                var guid = new Guid(hash);

                return guid.ToString();
            }
        }
        private string GenerateKey(string key)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(UTF8Encoding.UTF8.GetBytes(key));

                var guid = new Guid(hash);

                return guid.ToString();
            }
        }

        /// <summary>
        /// Validates before decoding, so a record is decrypted twice. Any failure returns ("Empty",
        /// "Empty").
        /// </summary>
        private Tuple<string, string> ProcessBytes(byte[] byteArray)
        {
            try
            {
                if (!this.IsValid(byteArray))
                {
                    return new Tuple<string, string>("Empty", "Empty");
                }

                EnhancedRijndaelCryptor.DefaultCryptor.Key =
                    SIDHelper.Value.ToLower().Replace("-", "").Substring(0, 16);

                // conver byte array to memorystream
                var decrypedStreamForHex = EnhancedRijndaelCryptor.DefaultCryptor.Decrypt(StreamHelper.ConvertToMemoryStream(byteArray));

                // convert the resulting decrypted file as string.
                byte[] sbBytes = StreamHelper.ConvertToArray(decrypedStreamForHex, true);

                var decryptedHEXChars = System.Text.UTF8Encoding.UTF8.GetString(sbBytes);

                var recordBytes = UTF8Encoding.UTF8.GetBytes(decryptedHEXChars);

       

                // The hex characters at positions 1–2 give the value length and those at 3–4 give
                // the key length; '0','C' gives 12.
                var valLen = Convert.ToInt32((((char)recordBytes[1]).ToString()) + (((char)recordBytes[2]).ToString()), 16);
                string valueString = "";

                var keyLen = Convert.ToInt32((((char)recordBytes[3]).ToString()) + (((char)recordBytes[4]).ToString()), 16);
                string keyString = "";

                // For valLen 3, the value is read from positions 6, 12 and 18.
                for (int i = 0; i < valLen; i++)
                {
                    valueString += (((char)recordBytes[valueIndices[i]]).ToString());
                }
                for (int i = 0; i < keyLen; i++)
                {
                    keyString += (((char)recordBytes[keyIndices[i]]).ToString());
                }

                return new Tuple<string, string>(keyString, valueString);

            }
            catch
            {
                Trace.TraceWarning("Could not process trial information.");
                return new Tuple<string, string>("Empty", "Empty");
            }
        }

        /// <summary>
        /// A record passes only if it decrypts, is exactly 492 bytes and its stored hash matches a
        /// fresh SHA-256 of bytes 0–119. Any exception, such as a decryption failure, gives false.
        /// </summary>
        private bool IsValid(byte[] byteArray)
        {
            try
            {
                EnhancedRijndaelCryptor.DefaultCryptor.Key =
                    SIDHelper.Value.ToLower().Replace("-", "").Substring(0, 16);

                var decrypedStreamForHex = EnhancedRijndaelCryptor.DefaultCryptor.Decrypt(StreamHelper.ConvertToMemoryStream(byteArray));

                byte[] sbBytes = StreamHelper.ConvertToArray(decrypedStreamForHex, true);

                var decryptedHEXChars = System.Text.UTF8Encoding.UTF8.GetString(sbBytes);

                var recordBytes = UTF8Encoding.UTF8.GetBytes(decryptedHEXChars);

                // check for length.
                if (recordBytes.Length != 492)
                {
                    return false;
                }

                bool returnValue = true;
                try
                {
                    byte[] expectedHashHex = new byte[64];
                    // The 64 hex characters at 360 are turned by HexString2Ascii into 32
                    // characters whose codes are the hash bytes; "a1" becomes 0xA1.
                    Array.Copy(recordBytes, 360, expectedHashHex, 0, 64);
                    var expectedHashChars = HexString2Ascii(System.Text.UTF8Encoding.UTF8.GetString(expectedHashHex));

                    byte[] expectedHash = new byte[32];
                    for (int i = 0; i < 32; i++)
                    {
                        expectedHash[i] = Convert.ToByte(expectedHashChars[i]);
                    }

                    var hashedData = SHA256.Create().ComputeHash(recordBytes, 0, 120);

                    // All 32 bytes are compared; a single mismatch makes the record invalid.
                    for (int i = 0; i < 32; i++)
                    {
                        returnValue &= expectedHash[i] == hashedData[i];
                    }
                }
                catch
                {
                    returnValue = false;
                }

                return returnValue;
            }
            catch
            {
                return false;
            }

        }
        #endregion

        /// <summary>
        /// Created on the first read of Current and reused afterwards.
        /// </summary>
        private static ValueStore _current;
        public static ValueStore Current
        {
            get
            {
                if (_current == null)
                {
                    _current = new ValueStore();
                }
                return _current;
            }
        }

        /// <summary>
        /// Writes each character code as at least two lowercase hex digits, so "AB" becomes "4142".
        /// A code above 0xFF gives more than two digits.
        /// </summary>
        public static string ConvertStringToHex(string asciiString)

        {

            string hex = "";

            string ascii = asciiString;



            for (int i = 0; i < ascii.Length; i++)

            {

                int tmp = (int)ascii[i];

                hex += string.Format("{0:x2}", Convert.ToUInt32(tmp.ToString()));

            }

            return hex;

        }



        /// <summary>
        /// Consumes two hex digits per pass, so "4142" becomes "AB". An odd-length input throws
        /// when a single digit remains.
        /// </summary>
        public static string ConvertHexToString(string HexValue)

        {

            string StrValue = "";

            while (HexValue.Length > 0)

            {

                StrValue += System.Convert.ToChar(System.Convert.ToUInt32(HexValue.Substring(0, 2), 16)).ToString();

                HexValue = HexValue.Substring(2, HexValue.Length - 2);

            }

            return StrValue;

        }

    }
}
