/*
 * Derives a machine identifier string from a registry value and, when that is unset, from two
 * properties of the first object returned by a WMI query, then hashes them into one text value.
 * The public Fingerprint property computes it once and keeps it in a static field that later reads
 * return. ComputeFingerprint calls ReadRegistryValue up to twice and falls back to a StringTable
 * text, so hashing always has a primary input. Failures while querying WMI or reading the registry
 * are reported through ErrorReporter and replaced by fallbacks rather than thrown.
 */
namespace App {
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Security.Cryptography;
    
    
    internal class MachineFingerprint {
        
        /// <summary>
        /// A cached value that StringChecker flags is treated as unset, so such a fingerprint is
        /// recomputed on every read.
        /// </summary>
        private static string cachedFingerprint;
        
        public MachineFingerprint() {
        }

        public static string Fingerprint {
            get {
                if (!StringChecker.Invoke(cachedFingerprint)) {
                    return cachedFingerprint;
                }
                cachedFingerprint = ComputeFingerprint();
                return cachedFingerprint;
            }
        }
        
        private static string ComputeFingerprint() {
            // The initial collection comes from WmiQueryHolder38.WmiResults; if the query below
            // throws, the error is reported and that initial collection is used instead.
            System.Management.ManagementObjectCollection adapters = WmiQueryHolder38.WmiResults;
            try {
                adapters = HintPalette.Call(QueryTextHolder.Invoke(StringTable.Get(9942)));
            }
            catch {
                ErrorReporter.Invoke(StringTable.Get(9997));
            }
            string primaryValue = ReadRegistryValue();
            string secondaryValue = "";
            if (adapters != null) {
                // Adapter properties are read only when the registry gave nothing. The break stops
                // after the first object, so later objects never contribute, and each property
                // read has its own catch so one failure leaves the other value intact.
                if (StringChecker.Invoke(primaryValue)) {
                    System.Management.ManagementObjectCollection.ManagementObjectEnumerator enumerator = Holder064.Call(adapters);
                    try {
                        while (Holder106.Call(enumerator)) {
                            System.Management.ManagementObject adapter = ManagementObjectCaster.ToManagementObject(SharedHolder113.Call(enumerator));
                            try {
                                primaryValue = InstanceHolder088.Call(ProtectedHolder63.Call(DefaultHolder108.Call(RatingPalette.Call(adapter), StringTable.Get(10058))));
                            }
                            catch {
                                ErrorReporter.Invoke(StringTable.Get(10067));
                            }
                            try {
                                secondaryValue = InstanceHolder088.Call(ProtectedHolder63.Call(DefaultHolder108.Call(RatingPalette.Call(adapter), StringTable.Get(10118))));
                            }
                            catch {
                                ErrorReporter.Invoke(StringTable.Get(10153));
                            }
                            break;
                        }
                    }
                    finally {
                        if (enumerator != null) {
                            Holder0012.Call(enumerator);
                        }
                    }
                }
            }
            // An empty primary retries the registry; otherwise an empty secondary takes the
            // registry value. The secondary may still be empty and is then hashed as an empty
            // input.
            if (StringChecker.Invoke(primaryValue)) {
                primaryValue = ReadRegistryValue();
            }
            else if (StringChecker.Invoke(secondaryValue)) {
                secondaryValue = ReadRegistryValue();
            }
            if (StringChecker.Invoke(primaryValue)) {
                primaryValue = StringTable.Get(10218);
            }
            // Each input is encoded with the SharedHolder128 object and hashed twice, once with
            // the md5 instance and once with SHA-1.
            ElbeTor.VelvoDor.Cryptography.MiroTraMD5 md5 = InstanceHolder083.Invoke();
            System.Security.Cryptography.SHA1CryptoServiceProvider sha1 = Holder027.Invoke();
            byte[] primaryBytes = ProtectedHolder82.Call(SharedHolder128.Invoke(), primaryValue);
            byte[] secondaryBytes = ProtectedHolder82.Call(SharedHolder128.Invoke(), secondaryValue);
            byte[] primaryMd5 = Holder0282.Call(md5, primaryBytes);
            byte[] secondaryMd5 = Holder0282.Call(md5, secondaryBytes);
            byte[] primarySha1 = ProtectedHolder93.Call(sha1, primaryBytes);
            byte[] secondarySha1 = ProtectedHolder93.Call(sha1, secondaryBytes);
            // One buffer is reused: the primary digests are joined and hashed with md5, Holder120
            // is applied to the buffer, then the secondary digests are joined and hashed with
            // SHA-1, and the two text forms are combined.
            System.Collections.Generic.List<byte> buffer = SharedHolder122.Invoke();
            InstanceHolder003.Call(buffer, primaryMd5);
            InstanceHolder003.Call(buffer, primarySha1);
            string hash = SingletonHolder149.Invoke(Holder0282.Call(md5, SharedHolder013.Call(buffer)));
            Holder120.Call(buffer);
            InstanceHolder003.Call(buffer, secondaryMd5);
            InstanceHolder003.Call(buffer, secondarySha1);
            byte[] combinedSha1 = ProtectedHolder93.Call(sha1, SharedHolder013.Call(buffer));
            hash = MapperSwatch.Invoke(hash, SingletonHolder149.Invoke(combinedSha1));
            // Joins a slice of hash chosen by two ConstantTable values with a slice starting at
            // hash length minus a third value, so hash must be long enough for both. The result
            // loses a StringTable text and is hashed with md5 again to give the returned text.
            string reordered = MapperSwatch.Invoke(InstanceHolder072.Call(hash, ConstantTable.Get(3668), ConstantTable.Get(3672)), Holder126.Call(hash, Holder047.Call(hash) - ConstantTable.Get(3676)));
            reordered = ProtectedHolder16.Call(reordered, StringTable.Get(10291), string.Empty);
            byte[] reorderedBytes = ProtectedHolder82.Call(SharedHolder128.Invoke(), reordered);
            return InstanceHolder100.Call(ProtectedHolder16.Call(Holder085.Invoke(Holder0282.Call(md5, reorderedBytes)), StringTable.Get(412), ""));
        }
        
        /// <summary>
        /// Returns the text of one registry value, or an empty string when the key or value is
        /// missing or any step throws. The registry view depends on AdapterHolder.Invoke().
        /// </summary>
        private static string ReadRegistryValue() {
            Microsoft.Win32.RegistryKey key = RegistryRootHolder.Root;
            try {
                int hive = ConstantTable.Get(3680);
                int view;
                if (!AdapterHolder.Invoke()) {
                    view = ConstantTable.Get(3684);
                }
                else {
                    view = ConstantTable.Get(3688);
                }
                key = Holder0502.Invoke((Microsoft.Win32.RegistryHive)(hive), (Microsoft.Win32.RegistryView)(view));
                key = Holder063.Call(key, StringTable.Get(10294), ConstantTable.Get(3692) != 0);
                if (key != null) {
                    object value = Holder0052.Call(key, StringTable.Get(10357));
                    if (value != null) {
                        return InstanceHolder088.Call(value);
                    }
                }
            }
            catch {
                ErrorReporter.Invoke(StringTable.Get(10380));
                return string.Empty;
            }
            return string.Empty;
        }
    }
}
