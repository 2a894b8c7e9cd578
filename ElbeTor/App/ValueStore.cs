/*
 * Keeps a small per-key record in two copies, a file under the user's application data folder and
 * a binary value under a current-user registry key, and reconciles them on read. SaveRecord builds
 * an ASCII record from random hex, length digits, selected characters of key and value and an
 * MD5-derived checksum, passes it through the shared AesEncryptor with a passphrase cut from the
 * machine SID, and writes the bytes to both stores. LoadRecord reads both copies, chooses one that
 * passes ValidateRecord, rewrites the other store from it, and ParseRecord recovers the key and
 * value. A failed validation or parse yields the pair ("Trial Expired", "Trial Expired").
 * IncrementRecord chains a load and a save to add days to a stored count.
 */
using System;
using Microsoft.Win32;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace App
{
    /// <summary>
    /// Process-wide store reached through Instance; every public read and write goes through the
    /// file and registry helpers below.
    /// </summary>
    internal sealed class ValueStore
    {
        private byte[] recordData;
        /// <summary>
        /// Names both the registry subkey under HKCU\Software and a folder segment of the data
        /// path, so it must be set before any load or save.
        /// </summary>
        public string productId;
        /// <summary>
        /// First folder segment under the application data folder in GetDataFilePath.
        /// </summary>
        private string companyName;
        private DESCryptoServiceProvider desProvider;
        private byte[] keyBytes;
        private byte[] ivBytes;
        /// <summary>
        /// Maps a character position of the key to a byte index inside the record; SaveRecord
        /// writes through it and ParseRecord reads through it, so both must agree.
        /// </summary>
        private readonly byte[] keyIndexMap;
        /// <summary>
        /// Same role as keyIndexMap but for characters of the value.
        /// </summary>
        private readonly byte[] valueIndexMap;
        /// <summary>
        /// Lazily created by Instance and reused afterwards.
        /// </summary>
        private static ValueStore instance;

        /// <summary>
        /// Returns the key with the new total, or ("Trial Expired", 0) when parsing or saving
        /// fails.
        /// </summary>
        public Tuple<string, int> IncrementRecord(string key, int days)
        {
            Tuple<string, string> record = this.LoadRecord(key);
            int total = 0;
            // LoadRecord returns ("Trial Expired", "Trial Expired") for a missing or invalid
            // record, so in that case TryParse fails on Item2 and the method falls through to the
            // failure pair.
            if (record.Item1 == "Trial Expired")
            {
                if (int.TryParse(record.Item2, out total))
                {
                    total += days;
                    if (this.SaveRecord(key, total.ToString(), ConstantTable.Get(7776) != 0))
                    {
                        return new Tuple<string, int>(key, total);
                    }
                }
            }
            else
            {
                // Any other loaded record is replaced by a fresh value of just days, not added to.
                if (this.SaveRecord(key, days.ToString(), ConstantTable.Get(7780) != 0))
                {
                    return new Tuple<string, int>(key, days);
                }
            }
            // Reached when the stored value is not an integer or SaveRecord reports false.
            return new Tuple<string, int>("Trial Expired", 0);
        }

        /// <summary>
        /// Any exception while building, encoding or writing is swallowed and reported as false, so
        /// callers only see success or failure.
        /// </summary>
        public bool SaveRecord(string key, string value, bool overwrite = false)
        {
            try
            {
                string fileName = this.GetFileName(key);
                string valueName = this.GetValueName(key);
                // Fifteen random bytes give a 30-character lowercase hex buffer; every slot not
                // overwritten below keeps random filler.
                byte[] randomBytes = new byte[15];
                new RNGCryptoServiceProvider().GetBytes(randomBytes);
                string randomHex = "";
                foreach (byte randomByte in randomBytes)
                {
                    randomHex = randomHex + randomByte.ToString("x2");
                }
                byte[] record = ASCIIEncoding.ASCII.GetBytes(randomHex);
                // Lengths become at least two hex digits, e.g. a 26-character key gives "1a"; only
                // the characters picked by the constant indexes are copied.
                string keyLengthHex = key.Length.ToString("x2");
                string valueLengthHex = value.Length.ToString("x2");
                record[4] = (byte)valueLengthHex[ConstantTable.Get(7804)];
                record[5] = (byte)valueLengthHex[ConstantTable.Get(7812)];
                record[6] = (byte)keyLengthHex[ConstantTable.Get(7820)];
                record[7] = (byte)keyLengthHex[ConstantTable.Get(7828)];
                // Copies key characters at positions 8, 18, 28 and so on, so a key of 8 characters
                // or fewer contributes none; an index outside the record throws and makes the
                // method return false.
                for (int i = 8; i < key.Length; i += 10)
                {
                    record[this.keyIndexMap[i]] = (byte)Convert.ToInt32(key[i]);
                }
                for (int j = 9; j < value.Length; j += 10)
                {
                    record[this.valueIndexMap[j]] = (byte)Convert.ToInt32(value[j]);
                }
                // MD5 is taken over the 8 record bytes starting at offset 7, after the length
                // digits and mapped characters are in place.
                byte[] hash = MD5.Create().ComputeHash(record, 7, 8);
                StringBuilder sb = new StringBuilder();
                // Starting at 9 with step 10 over a 16-byte hash selects only hash[9], so two
                // uppercase hex characters land at record[12] and record[13].
                for (int k = 9; k < hash.Length; k += 10)
                {
                    sb.Append(hash[k].ToString("X2"));
                }
                byte[] hashBytes = ASCIIEncoding.ASCII.GetBytes(sb.ToString());
                for (int m = 0; m < hashBytes.Length; m++)
                {
                    record[12 + m] = hashBytes[m];
                }
                string recordText = ASCIIEncoding.ASCII.GetString(record);
                // The passphrase is a substring of the machine SID text with one substring
                // removed, so the same derivation must be used on the read side for the bytes to
                // round-trip.
                AesEncryptor.Instance.Passphrase = MachineIdentity.MachineSid.ToString().Replace(StringTable.Get(412), "").Substring(ConstantTable.Get(7876), ConstantTable.Get(7880));
                // The write path runs Decrypt while ValidateRecord and ParseRecord run Encrypt
                // with the same passphrase derivation, so the two directions must be changed
                // together.
                byte[] data = StreamUtil.ReadAll(AesEncryptor.Instance.Decrypt(StreamUtil.ToStream(recordText, TextEncodingHolder115.TextEncoding)), ConstantTable.Get(7884) != 0);
                // The file copy honours overwrite, while the registry copy is always written.
                this.SaveData(data, valueName, fileName, overwrite);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads both copies and returns the parsed record from whichever copy validates, restoring
        /// the other store from it.
        /// </summary>
        public Tuple<string, string> LoadRecord(string key)
        {
            string fileName;
            fileName = this.GetFileName(key);
            string valueName;
            valueName = this.GetValueName(key);
            byte[] fileData;
            fileData = null;
            byte[] registryData;
            registryData = null;
            bool hasFile;
            hasFile = false;
            bool hasRegistry;
            hasRegistry = false;
            if (File.Exists(this.GetDataFilePath(fileName)))
            {
                FileStream stream;
                stream = new FileStream(this.GetDataFilePath(fileName), FileMode.Open, FileAccess.Read, FileShare.Read);
                try
                {
                    hasFile = true;
                    // The checked cast throws OverflowException for a file longer than
                    // int.MaxValue bytes.
                    fileData = new byte[checked((int)stream.Length)];
                    stream.Read(fileData, 0, fileData.Length);
                }
                finally
                {
                    if (stream != null)
                    {
                        stream.Dispose();
                    }
                }
            }
            registryData = this.ReadFromRegistry(valueName);
            if (registryData != null)
            {
                hasRegistry = true;
            }
            // Non-short-circuit & is harmless here because both flags are plain booleans.
            if (hasFile & hasRegistry)
            {
                bool sameLength;
                // Bytes are compared only when lengths match, so sameLength must be tested
                // together with same below.
                sameLength = fileData.Length == registryData.Length;
                bool same;
                same = true;
                if (sameLength)
                {
                    int x;
                    x = 0;
                    while (x < fileData.Length)
                    {
                        same &= registryData[x] == fileData[x];
                        x++;
                    }
                }
                // Identical copies need a single validation and no repair.
                if (same & sameLength)
                {
                    if (this.ValidateRecord(fileData))
                    {
                        return this.ParseRecord(fileData);
                    }
                    return new Tuple<string, string>("Trial Expired", "Trial Expired");
                }
                // When the copies differ the file is preferred; a valid file overwrites the
                // registry value, otherwise a valid registry value overwrites the file.
                if (this.ValidateRecord(fileData))
                {
                    this.SaveToRegistry(valueName, fileData);
                    return this.ParseRecord(fileData);
                }
                if (this.ValidateRecord(registryData))
                {
                    this.SaveToFile(registryData, fileName, true);
                    return this.ParseRecord(registryData);
                }
                return new Tuple<string, string>("Trial Expired", "Trial Expired");
            }
            // Only the registry copy exists, so a valid one recreates the file with overwrite set.
            if (hasRegistry)
            {
                if (this.ValidateRecord(registryData))
                {
                    this.SaveToFile(registryData, fileName, true);
                    return this.ParseRecord(registryData);
                }
                return new Tuple<string, string>("Trial Expired", "Trial Expired");
            }
            // Only the file exists, so a valid one recreates the registry value.
            if (hasFile)
            {
                if (this.ValidateRecord(fileData))
                {
                    this.SaveToRegistry(valueName, fileData);
                    return this.ParseRecord(fileData);
                }
                return new Tuple<string, string>("Trial Expired", "Trial Expired");
            }
            // Neither store holds data for this key.
            return new Tuple<string, string>("Trial Expired", "Trial Expired");
        }

        /// <summary>
        /// Created on first access without any locking and returned on every later call.
        /// </summary>
        public static ValueStore Instance
        {
            get
            {
                if (instance != null)
                {
                    return instance;
                }
                instance = new ValueStore();
                return instance;
            }
        }

        /// <summary>
        /// Writes the file first, subject to overwrite, then the registry value unconditionally.
        /// </summary>
        private void SaveData(byte[] data, string valueName, string fileName, bool overwrite = false)
        {
            this.SaveToFile(data, fileName, overwrite);
            this.SaveToRegistry(valueName, data);
        }

        private void SaveToFile(byte[] data, string fileName, bool overwrite = false)
        {
            // Writes when the file is absent or overwrite is true; errors are only traced, so the
            // caller cannot tell a failed write.
            bool condition = !File.Exists(this.GetDataFilePath(fileName)) | overwrite;
            if (condition)
            {
                try
                {
                    string path;
                    path = this.GetDataFilePath(fileName);
                    File.WriteAllBytes(path, data);
                    LicenseStore.RestrictFileAccess(path);
                }
                catch
                {
                    Trace.WriteLine("save data error");
                }
            }
        }

        /// <summary>
        /// Opens HKCU\Software\productId for writing and creates it when missing; if creation fails
        /// the key stays null and nothing is written.
        /// </summary>
        private void SaveToRegistry(string valueName, byte[] data)
        {
            RegistryKey registryKey;
            registryKey = Registry.CurrentUser.OpenSubKey("Software\\" + this.productId, true);
            bool isNull;
            isNull = registryKey == null;
            if (isNull)
            {
                try
                {
                    registryKey = Registry.CurrentUser.CreateSubKey("Software\\" + this.productId);
                }
                catch
                {
                    Trace.WriteLine("create registry error");
                }
            }
            bool condition;
            condition = registryKey != null;
            if (condition)
            {
                try
                {
                    registryKey.SetValue(valueName, data, RegistryValueKind.Binary);
                }
                catch
                {
                    Trace.WriteLine("write registry error");
                }
                finally
                {
                    // The key is closed even when SetValue throws.
                    registryKey.Close();
                }
            }
        }

        /// <summary>
        /// Returns null when the subkey is missing, the value is missing, or the stored value is
        /// not a byte array, since the as cast yields null.
        /// </summary>
        private byte[] ReadFromRegistry(string valueName)
        {
            RegistryKey registryKey;
            registryKey = Registry.CurrentUser.OpenSubKey("Software\\" + this.productId, true);
            bool isNull;
            isNull = registryKey == null;
            byte[] result;
            if (isNull)
            {
                result = null;
            }
            else
            {
                bool condition;
                condition = registryKey != null;
                if (condition)
                {
                    byte[] result2;
                    result2 = registryKey.GetValue(valueName, null) as byte[];
                    registryKey.Close();
                    result = result2;
                }
                else
                {
                    result = null;
                }
            }
            return result;
        }

        /// <summary>
        /// Turns each pair of hex digits into one character, e.g. "4142" gives "AB"; a trailing odd
        /// digit is ignored because the loop needs two remaining characters.
        /// </summary>
        private string HexToString(string hex)
        {
            StringBuilder sb;
            sb = new StringBuilder();
            int i;
            i = 0;
            while (i <= hex.Length - 2)
            {
                sb.Append(Convert.ToChar(int.Parse(hex.Substring(i, 2), NumberStyles.HexNumber)));
                i += 2;
            }
            return sb.ToString();
        }

        private string StringToHex(string text)
        {
            StringBuilder sb;
            sb = new StringBuilder();
            int i;
            i = 0;
            while (i < text.Length)
            {
                byte s;
                s = Convert.ToByte(text[i]);
                sb.Append(s.ToString("X2"));
                i++;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Builds ApplicationData\companyName\productId\DMData and creates it on demand; a creation
        /// failure is only traced, so the later file read or write fails instead.
        /// </summary>
        private string GetDataFilePath(string fileName)
        {
            string app;
            app = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), this.companyName, this.productId, "DMData");
            bool condition;
            condition = !Directory.Exists(app);
            if (condition)
            {
                try
                {
                    Directory.CreateDirectory(app);
                }
                catch
                {
                    Trace.WriteLine("create directory error");
                }
            }
            return Path.Combine(app, fileName);
        }

        /// <summary>
        /// The Guid constructor needs exactly 16 bytes and throws otherwise, so the hash output
        /// length decides whether this works.
        /// </summary>
        private string GetFileName(string key)
        {
            ElbeTor.VelvoDor.Cryptography.MiroTraMD5 md;
            md = new ElbeTor.VelvoDor.Cryptography.MiroTraMD5();
            string result;
            try
            {
                byte[] source;
                source = md.Hash(Encoding.Default.GetBytes(key));
                Guid g;
                g = new Guid(source);
                result = g.ToString();
            }
            finally
            {
                ((IDisposable)md)?.Dispose();
            }
            return result;
        }

        /// <summary>
        /// Differs from GetFileName only in encoding the key as ASCII rather than Encoding.Default,
        /// so a key with non-ASCII characters can map to a value name unrelated to its file name.
        /// </summary>
        private string GetValueName(string key)
        {
            ElbeTor.VelvoDor.Cryptography.MiroTraMD5 md;
            md = new ElbeTor.VelvoDor.Cryptography.MiroTraMD5();
            string result;
            try
            {
                byte[] source;
                source = md.Hash(Encoding.ASCII.GetBytes(key));
                Guid g;
                g = new Guid(source);
                result = g.ToString();
            }
            finally
            {
                ((IDisposable)md)?.Dispose();
            }
            return result;
        }

        /// <summary>
        /// Validates first, then decodes the record with the same passphrase derivation as
        /// ValidateRecord and returns (key, value); any exception is logged and gives the failure
        /// pair.
        /// </summary>
        private Tuple<string, string> ParseRecord(byte[] record)
        {
            Tuple<string, string> result;
            try
            {
                if (this.ValidateRecord(record))
                {
                    AesEncryptor.Instance.Passphrase = MachineIdentity.MachineSid.ToString().Replace(StringTable.Get(412), "").Substring(ConstantTable.Get(8004), ConstantTable.Get(8008));
                    byte[] array;
                    array = StreamUtil.ReadAll(AesEncryptor.Instance.Encrypt(StreamUtil.ToStream(record)), ConstantTable.Get(8012) != 0);
                    string hashkey;
                    hashkey = ASCIIEncoding.ASCII.GetString(array);
                    byte[] rgbIV;
                    rgbIV = ASCIIEncoding.ASCII.GetBytes(hashkey);
                    char c = (char)rgbIV[0];
                    char c2 = (char)rgbIV[1];
                    int valueLength;
                    // The first two characters hold the value length and the next two the key
                    // length, both read in the number base from the constant table.
                    valueLength = Convert.ToInt32(c.ToString() + c2.ToString(), ConstantTable.Get(8024));
                    string value;
                    value = "";
                    c = (char)rgbIV[2];
                    c2 = (char)rgbIV[3];
                    int keyLength;
                    keyLength = Convert.ToInt32(c.ToString() + c2.ToString(), ConstantTable.Get(8036));
                    string key;
                    key = "";
                    int i;
                    i = 4;
                    // The length works as an upper bound on the position, not as a character
                    // count: with valueLength 9, i takes 4, 6 and 8, so three characters are read
                    // through valueIndexMap.
                    while (i < valueLength)
                    {
                        c2 = (char)rgbIV[(int)this.valueIndexMap[i]];
                        value = value + c2.ToString();
                        i += 2;
                    }
                    int k;
                    k = 5;
                    // Key characters start at odd position 5 and step by 2 up to keyLength, read
                    // through keyIndexMap.
                    while (k < keyLength)
                    {
                        c2 = (char)rgbIV[(int)this.keyIndexMap[k]];
                        key = key + c2.ToString();
                        k += 2;
                    }
                    result = new Tuple<string, string>(key, value);
                }
                else
                {
                    result = new Tuple<string, string>("Trial Expired", "Trial Expired");
                }
            }
            catch
            {
                ErrorLogger.Log(StringTable.Get(15684));
                result = new Tuple<string, string>("Trial Expired", "Trial Expired");
            }
            return result;
        }

        /// <summary>
        /// A record is valid only if it decodes, has the expected length, and the checksum digits
        /// embedded in it match selected bytes of an MD5 over part of the decoded data; any
        /// exception counts as invalid.
        /// </summary>
        private bool ValidateRecord(byte[] record)
        {
            bool result;
            try
            {
                AesEncryptor.Instance.Passphrase = MachineIdentity.MachineSid.ToString().Replace(StringTable.Get(412), "").Substring(ConstantTable.Get(8056), ConstantTable.Get(8060));
                byte[] array;
                array = StreamUtil.ReadAll(AesEncryptor.Instance.Encrypt(StreamUtil.ToStream(record)), ConstantTable.Get(8064) != 0);
                string hashkey;
                hashkey = ASCIIEncoding.ASCII.GetString(array);
                byte[] rgbIV;
                rgbIV = ASCIIEncoding.ASCII.GetBytes(hashkey);
                if (rgbIV.Length != ConstantTable.Get(8068))
                {
                    result = false;
                }
                else
                {
                    bool valid;
                    valid = true;
                    try
                    {
                        byte[] checksumHex;
                        checksumHex = new byte[ConstantTable.Get(8080)];
                        // The checksum is stored as hex text inside the decoded record and is
                        // turned back into characters by HexToString before comparison.
                        Array.Copy(rgbIV, ConstantTable.Get(8084), checksumHex, ConstantTable.Get(8088), ConstantTable.Get(8092));
                        string checksumText;
                        checksumText = this.HexToString(ASCIIEncoding.ASCII.GetString(checksumHex));
                        byte[] expected;
                        expected = new byte[ConstantTable.Get(8096)];
                        int x;
                        x = ConstantTable.Get(8100);
                        while (x < ConstantTable.Get(8108))
                        {
                            expected[x] = Convert.ToByte(checksumText[x]);
                            x += ConstantTable.Get(8104);
                        }
                        byte[] actual;
                        actual = MD5.Create().ComputeHash(rgbIV, ConstantTable.Get(8112), ConstantTable.Get(8116));
                        int i;
                        i = ConstantTable.Get(8120);
                        // Each selected position must match; valid is combined with & so one
                        // mismatch makes the whole record invalid.
                        while (i < ConstantTable.Get(8128))
                        {
                            valid = (valid & expected[i] == actual[i]);
                            i += ConstantTable.Get(8124);
                        }
                    }
                    catch
                    {
                        valid = false;
                    }
                    result = valid;
                }
            }
            catch
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Converts each character's code through a format string from the string table;
        /// Convert.ToByte parses the decimal code text, so a character above 255 throws
        /// OverflowException.
        /// </summary>
        public static string ToHexString(string text)
        {
            string str;
            str = "";
            string str2;
            str2 = text;
            int i;
            i = 0;
            while (i < str2.Length)
            {
                int a;
                a = (int)str2[i];
                str = str + string.Format(StringTable.Get(15932), Convert.ToByte(a.ToString()));
                i++;
            }
            return str;
        }

        public static string FromHexString(string hex)
        {
            string str;
            str = "";
            // Each pass turns a leading substring into a base-16 byte and character, then shortens
            // hex, until its length falls to the threshold from the constant table.
            for (; hex.Length > ConstantTable.Get(8168); hex = hex.Substring(ConstantTable.Get(8160), hex.Length - ConstantTable.Get(8164)))
            {
                string c;
                c = str;
                char @char;
                @char = Convert.ToChar(Convert.ToByte(hex.Substring(ConstantTable.Get(8148), ConstantTable.Get(8152)), 16));
                str = c + @char.ToString();
            }
            return str;
        }
    }
}
