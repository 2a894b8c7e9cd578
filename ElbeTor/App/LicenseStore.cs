/*
 * Persists the activation license to an XML file in a per-product folder and reads it back,
 * passing the payload through AesEncryptor under a passphrase derived from a hash. Save writes a
 * LicenseStoreData record tagged with a string-table entry, replaces any existing file, then
 * tightens the file's access rules. Load reads the file, picks a decoding path by that tag, and
 * returns data only when it matches a checksum built from MachineFingerprint, MachineIdentity and
 * InternalHolder89. ActivationResultBuilder calls VerifyIntegrity to check a server-supplied Hash2
 * against the same kind of checksum.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Timers;
using System.Security.Principal;
using System.Xml;
using System.Xml.Serialization;
using System.Security.AccessControl;
using ElbeTor.DalriTor.Store;

namespace App
{
    internal class LicenseStore
    {
        /// <summary>
        /// The shared instance is created on first access to Instance and then reused, but the
        /// public constructor still allows separate instances.
        /// </summary>
        private static LicenseStore instance;

        public LicenseStore()
        {
        }

        /// <summary>
        /// Both names are read once per instance and become part of the folder path that
        /// GetSettingsFile builds.
        /// </summary>
        private String companyName = Holder1482.Invoke();
        private String productName = RegionSwatch.Invoke();

        public static LicenseStore Instance
        {
            get
            {
                if (instance != null)
                {
                    return instance;
                }
                instance = new LicenseStore();
                return instance;
            }
        }

        public void Save(LicenseInfo licenseInfo)
        {
            String filePath = GetSettingsFile();

            String payload = ProgressPalette.Invoke(licenseInfo);

            // The passphrase is set on the shared AesEncryptor.Secure object and stays set for
            // later users of it; Load's second branch sets it again from the stored record.
            AesEncryptor.Secure.Passphrase = InstanceHolder072.Apply(licenseInfo.Hash2, ConstantTable.GetInt(6848), ConstantTable.GetInt(6852));

            byte[] protectedData = StreamUtil.ToBytes(AesEncryptor.Secure.Decrypt(StreamUtil.CreateMemoryStream(payload, TextEncodingHolder115.TextEncoding)), ConstantTable.GetInt(6856) != 0);

            LicenseStoreData storeData = ServerSwatch.Invoke();
            Holder082.Apply(storeData, StringTable.GetString(15312));
            // Load derives its passphrase from storeData itself, so the record carries Hash2
            // alongside the protected bytes.
            SharedHolder140.Apply(storeData, licenseInfo.Hash2);
            SingletonHolder077.Apply(storeData, SingletonHolder149.Invoke(protectedData));

            XmlSerializer xmlSerializer = Holder1222.Invoke(
                TypeResolver.Invoke(LicenseStoreDataTypeHandle.GetTypeHandle()));

            MemoryStream memoryStream = SingletonHolder065.Invoke();

            XmlWriter writer = InstanceHolder112.Invoke(memoryStream);

            // The XML is produced in memory first, so the old file is deleted only after a
            // complete image exists.
            SharedHolder134.Apply(xmlSerializer, writer, storeData);

            /* Ensure the file has been deleted before saving. */
            if (Holder001.Invoke(filePath))
            {
                // A failed delete is only logged, and the write below is still attempted.
                try
                {
                    FileDeleter.Invoke(filePath);
                }
                catch
                {
                    ErrorLogger.Invoke(StringTable.GetString(15321));
                }
            }

            try
            {
                // Write failures are only sent to debug output, so Save never throws for file
                // errors and callers cannot tell whether the file was written.
                FileWriter.Invoke(
                    filePath, 
                    InstanceHolder068.Apply(
                        memoryStream));
            }
            catch
            {
                DebugWriter.Invoke(StringTable.GetString(15398));
            }

            // This runs even after a failed write; RestrictFileAccess catches and logs its own
            // errors.
            RestrictFileAccess(filePath);
        }

        /// <summary>
        /// Returns null when the file is missing, deserializes to null, carries an unknown tag or
        /// fails its checksum. Returns ByteArrayHolder48.Data when the XML cannot be read, and the
        /// decoded license bytes otherwise.
        /// </summary>
        public byte[] Load()
        {
            String filePath = GetSettingsFile();

            if (!Holder001.Invoke(filePath))
            {
                return null;
            }

            // Mode, access and sharing all come from ConstantTable; the whole file is read in one
            // call into an array sized from the stream.
            FileStream stream = InstanceHolder102.Invoke(
                filePath,
                (FileMode)ConstantTable.GetInt(6860),
                (FileAccess)ConstantTable.GetInt(6864),
                (FileShare)ConstantTable.GetInt(6868));

            byte[] bytes = ByteArrayFactory.CreateArray((int)DefaultHolder33.Apply(stream));

            int bytesRead = RegionPalette.Apply(
                stream, 
                bytes, 
                ConstantTable.GetInt(6872), 
                (int)ByteArrayLength.GetLength(bytes));

            ProtectedHolder80.Apply(stream);

            XmlSerializer xmlSerializer = Holder1222.Invoke(
                TypeResolver.Invoke(LicenseStoreDataTypeHandle.GetTypeHandle()));
                
            XmlReader reader = ReaderHolder118.Reader;
            LicenseStoreData storeData = LicenseStoreDataHolder.Value;
            // Unreadable XML is treated as a corrupt store: the file is deleted, and a failure to
            // delete is only logged.
            try
            {
                reader = InternalHolder119.Invoke(
                    StreamUtil.CreateMemoryStream(bytes), 
                    ReaderSettingsFactory.Invoke());

                storeData = LicenseStoreDataCaster.Cast(
                    SharedHolder074.Apply(
                    xmlSerializer, 
                    reader));
            }
            catch
            {
                DebugWriter.Invoke(StringTable.GetString(15445));
                try
                {
                    FileDeleter.Invoke(filePath);
                }
                catch (Exception)
                {
                    DebugWriter.Invoke(StringTable.GetString(15502));
                }
                return ByteArrayHolder48.Data;
            }

            if (storeData == null)
            {
                return null;
            }

            // Two stored tags are accepted. The second is the entry Save writes; the first uses
            // AesEncryptor.Instance with VerifyHash instead of AesEncryptor.Secure with
            // VerifyIntegrity.
            if (BorderSwatch.Invoke(SingletonHolder059.Apply(storeData), 
                StringTable.GetString(15577)))
            {
                AesEncryptor.Instance.Passphrase = InstanceHolder072.Apply(Holder149.Apply(storeData), ConstantTable.GetInt(6876), ConstantTable.GetInt(6880));

                string decoded = StreamUtil.ReadToString(
                    AesEncryptor.Instance.Encrypt(StreamUtil.CreateMemoryStream(Holder084.Invoke(LicenseDataGetter.Apply(storeData)))),
                    null, ConstantTable.GetInt(6884) != 0);

                // The checksum is compared with text decoded from the converted result, and that
                // same converted result is returned.
                if (VerifyHash(TextDecoder.Apply(SharedHolder128.Invoke(), Holder084.Invoke(decoded))))
                {
                    return Holder084.Invoke(decoded);
                }
            }
            else if (BorderSwatch.Invoke(SingletonHolder059.Apply(storeData), 
                StringTable.GetString(15312)))
            {
                AesEncryptor.Secure.Passphrase = InstanceHolder072.Apply(Holder149.Apply(storeData), ConstantTable.GetInt(6888), ConstantTable.GetInt(6892));

                string decoded = StreamUtil.ReadToString(
                    AesEncryptor.Secure.Encrypt(StreamUtil.CreateMemoryStream(Holder084.Invoke(LicenseDataGetter.Apply(storeData)))),
                    null, ConstantTable.GetInt(6896) != 0);

                // Here the decoded string itself must equal the checksum before it is converted
                // and returned; a mismatch falls through to null.
                if (VerifyIntegrity(decoded))
                {
                    return ProtectedHolder82.Apply(SharedHolder128.Invoke(), decoded);
                }
            }
            return null;
        }

        /// <summary>
        /// The folder is created on demand. If creation fails, the path is still returned and the
        /// failure only shows up in later file operations.
        /// </summary>
        private String GetSettingsFile()
        {
            String directory = InternalHolder131.Invoke(
                SingletonHolder079.Invoke(
                    (Environment.SpecialFolder)ConstantTable.GetInt(6900)), 
                SharedHolder117.Invoke(
                    productName,
                    companyName,
                    StringTable.GetString(8383)));

            if (!InternalHolder153.Invoke(directory))
            {
                try
                {
                    InternalHolder145.Invoke(directory);
                }
                catch
                {
                    DebugWriter.Invoke(StringTable.GetString(32));
                }
            }

            return InternalHolder131.Invoke(directory, StringTable.GetString(11504));
        }

        /// <summary>
        /// The checksum comes from hashing the concatenated key and then appending the chosen hash
        /// bytes to one string, each formatted with the same string-table format. data matches only
        /// if its InstanceHolder100 form equals that of the checksum.
        /// </summary>
        public Boolean VerifyHash(String data)
        {
            /* build key. */
            String key = StringConcatenator.Invoke(
                MachineFingerprint.Fingerprint, 
                MachineIdentity.MachineSid, 
                InternalHolder89.Invoke());

            byte[] hashData = ProtectedHolder93.Apply(
                Holder027.Invoke(),
                ProtectedHolder82.Apply(
                    SharedHolder128.Invoke(),
                    key));

            StringBuilder stringBuilder = InternalHolder120.Invoke();

            String hashForChecksum;
            // The start index and step both come from ConstantTable, so those entries decide which
            // hash bytes enter the string.
            for (int i = ConstantTable.GetInt(6904); i < (int)ByteArrayLength.GetLength(hashData); i += ConstantTable.GetInt(6908))
            {
                InstanceHolder120.Apply(stringBuilder,
                    Holder057.Invoke(
                        ref hashData[i], StringTable.GetString(15586)));
            }

            hashForChecksum = InstanceHolder088.Apply(stringBuilder);

            return DefaultHolder11.Apply(
                InstanceHolder100.Apply(
                    data), 
                InstanceHolder100.Apply(
                    hashForChecksum)
                );
        }

        /// <summary>
        /// This is built the same way as VerifyHash, except that the hash goes through CacheHolder
        /// instead of Holder027 and the loop bounds use different table entries, so the two checks
        /// are not interchangeable.
        /// </summary>
        public Boolean VerifyIntegrity(
            String data)
        {
            /* build key. */
            String key = StringConcatenator.Invoke(
                MachineFingerprint.Fingerprint, 
                MachineIdentity.MachineSid, 
                InternalHolder89.Invoke()
                );

            byte[] hashData = ProtectedHolder93.Apply(
                CacheHolder.Invoke(),
                ProtectedHolder82.Apply(
                    SharedHolder128.Invoke(),
                    key)
                );

            StringBuilder stringBuilder = InternalHolder120.Invoke();

            String hashForChecksum;
            for (int i = ConstantTable.GetInt(6912); i < (int)ByteArrayLength.GetLength(hashData); i += ConstantTable.GetInt(6916))
            {
                InstanceHolder120.Apply(stringBuilder,
                    Holder057.Invoke(
                        ref hashData[i], StringTable.GetString(15586)));
            }

            hashForChecksum = InstanceHolder088.Apply(stringBuilder);

            return DefaultHolder11.Apply(
                InstanceHolder100.Apply(
                    data), 
                InstanceHolder100.Apply(
                    hashForChecksum));
        }

        /// <summary>
        /// Builds one access rule for a well-known SID type, with rights, inheritance, propagation
        /// and control type taken from ConstantTable. It applies the rule through ProxySwatch to
        /// the file's security and writes that security back; any exception is logged and
        /// swallowed.
        /// </summary>
        internal static void RestrictFileAccess(String filePath)
        {
            try
            {
                FileInfo fileInfo = SingletonHolder122.Invoke(
                    filePath);

                FileSecurity fileSecurity = SharedHolder057.Apply(
                    fileInfo);

                ProxySwatch.Apply(fileSecurity,
                    SingletonHolder42.Invoke(
                        ConduitSwatch.Invoke(
                            (WellKnownSidType)ConstantTable.GetInt(6920), 
                            SecurityIdHolder.Identifier), 
                        (FileSystemRights)ConstantTable.GetInt(6924), 
                        (InheritanceFlags)ConstantTable.GetInt(6928), 
                        (PropagationFlags)ConstantTable.GetInt(6932), 
                        (AccessControlType)ConstantTable.GetInt(6936)));

                InstanceHolder001.Apply(
                    fileInfo, fileSecurity);
            }
            catch (Exception)
            {
                ErrorLogger.Invoke(StringTable.GetString(15591));
            }
        }
    }
}
