/*
 * Builds an activation request payload and checks signatures on what comes back. ActivationRequest
 * is the JSON body. Reading RequestPayload on ActivationClient fills that body from the
 * constructor arguments, machine values and any stored license, serializes it and formats it with
 * a string from StringTable. RequestPayload first calls CreateEncryptedSessionKey, which sets the
 * sessionKey field that the same getter then gives to AesEncryptor.Secure. As a result, each read
 * replaces sessionKey. VerifySignature checks an RSA PKCS#1 signature with the key from
 * InternalHolder118, and ComputeHash uses a passphrase built from the bundle identifier.
 */
using System.IO;
using System.Security.Cryptography;
using Newtonsoft.Json;

namespace App
{
    /// <summary>
    /// Newtonsoft.Json reads its internal properties only because each one carries JsonProperty.
    /// Under default settings, null members are left out, except key and identifier1, which are
    /// written as null.
    /// </summary>
    internal class ActivationRequest
    {
        private int? m_action;
        private string m_key;
        private long? m_activation_id;
        private long? m_license_id;
        private string m_version;
        private string m_email;
        private string m_name;
        private string m_identifier1;
        private string m_identifier2;
        private string m_reactivation;
        private string m_reactivation_identifier;
        private AdditionalInfo m_additional;

        public ActivationRequest()
        {
        }

        [JsonProperty("action", NullValueHandling = NullValueHandling.Ignore)]
        internal int? action
        {
            get
            {
                return this.m_action;
            }
            set
            {
                this.m_action = value;
            }
        }

        [JsonProperty("key")]
        internal string Key
        {
            get
            {
                return this.m_key;
            }
            set
            {
                this.m_key = value;
            }
        }

        [JsonProperty("activation_id", NullValueHandling = NullValueHandling.Ignore)]
        internal long? activation_id
        {
            get
            {
                return this.m_activation_id;
            }
            set
            {
                this.m_activation_id = value;
            }
        }

        [JsonProperty("license_id", NullValueHandling = NullValueHandling.Ignore)]
        internal long? license_id
        {
            get
            {
                return this.m_license_id;
            }
            set
            {
                this.m_license_id = value;
            }
        }

        [JsonProperty("version", NullValueHandling = NullValueHandling.Ignore)]
        internal string version
        {
            get
            {
                return this.m_version;
            }
            set
            {
                this.m_version = value;
            }
        }

        [JsonProperty("email", NullValueHandling = NullValueHandling.Ignore)]
        internal string email
        {
            get
            {
                return this.m_email;
            }
            set
            {
                this.m_email = value;
            }
        }

        [JsonProperty("name", NullValueHandling = NullValueHandling.Ignore)]
        internal string Name
        {
            get
            {
                return this.m_name;
            }
            set
            {
                this.m_name = value;
            }
        }

        [JsonProperty("identifier1")]
        internal string identifier1
        {
            get
            {
                return this.m_identifier1;
            }
            set
            {
                this.m_identifier1 = value;
            }
        }

        [JsonProperty("identifier2", NullValueHandling = NullValueHandling.Ignore)]
        internal string identifier2
        {
            get
            {
                return this.m_identifier2;
            }
            set
            {
                this.m_identifier2 = value;
            }
        }

        [JsonProperty("reactivation", NullValueHandling = NullValueHandling.Ignore)]
        internal string reactivation
        {
            get
            {
                return this.m_reactivation;
            }
            set
            {
                this.m_reactivation = value;
            }
        }

        [JsonProperty("reactivation_identifier", NullValueHandling = NullValueHandling.Ignore)]
        internal string reactivation_identifier
        {
            get
            {
                return this.m_reactivation_identifier;
            }
            set
            {
                this.m_reactivation_identifier = value;
            }
        }

        [JsonProperty("additional", NullValueHandling = NullValueHandling.Ignore)]
        internal AdditionalInfo additional
        {
            get
            {
                return this.m_additional;
            }
            set
            {
                this.m_additional = value;
            }
        }
    }

    /// <summary>
    /// Holds the inputs of one request. With status Unset the constructor's key is sent. With any
    /// other status an empty key is sent, and the stored license identifiers and the status number
    /// are passed to the request.
    /// </summary>
    internal class ActivationClient
    {
        private Status status;
        private string key;
        private string name;
        private string email;
        private bool? keepUpToDate;
        private string bundleId;
        /// <summary>
        /// Set by CreateEncryptedSessionKey and read later in the same RequestPayload call; it
        /// stays null until RequestPayload has been read once.
        /// </summary>
        private string sessionKey;

        internal ActivationClient(string key, string name, string email, Status status = Status.Unset)
        {
            this.key = key;
            this.name = name;
            this.email = email;
            this.status = status;
        }

        /// <summary>
        /// Null means no choice was made; RequestPayload adds an AdditionalInfo block only when
        /// Holder1332 returns true for the current value.
        /// </summary>
        internal bool? KeepUpToDate
        {
            get
            {
                return keepUpToDate;
            }
            set
            {
                keepUpToDate = value;
            }
        }

        public string RequestPayload
        {
            get
            {
                // Must run before the AesEncryptor step below, because it sets sessionKey, which
                // becomes the passphrase there.
                string encryptedKey = CreateEncryptedSessionKey();
                // Also kept in a field, because it is URL-encoded into the final arguments.
                this.bundleId = InternalHolder89.Invoke();
                ActivationRequest request = new ActivationRequest();
                string requestKey;
                // For example, with status Unset the constructor's key goes in; with any other
                // Status, EmptyString.Value goes in its place.
                if (this.status != Status.Unset)
                {
                    requestKey = EmptyString.Value;
                }
                else
                {
                    requestKey = this.key;
                }
                DefaultHolder21.Execute(request, requestKey);
                // When StringChecker.Invoke returns true for the name, EmptyString.Value is sent
                // instead; the email on the next line gets the same test.
                InstanceHolder074.Execute(request, StringChecker.Invoke(this.name) ? EmptyString.Value : this.name);
                ProtectedHolder21.Execute(request, StringChecker.Invoke(this.email) ? EmptyString.Value : this.email);
                // Both machine values are set whatever the status is.
                SharedHolder127.Execute(request, MachineFingerprint.Fingerprint);
                MapperPalette.Execute(request, MachineIdentity.MachineSid);
                if (this.status != Status.Unset)
                {
                    // A null result from the store skips the identifiers, but the status is still
                    // passed on below.
                    byte[] stored = LicenseStore.Instance.Load();
                    if (stored != null)
                    {
                        // The stored bytes become text through TextDecoder with the
                        // SharedHolder128 value before being read as LicenseInfo; a null
                        // LicenseInfo also skips the identifiers.
                        LicenseInfo license = JsonConvert.DeserializeObject<LicenseInfo>(TextDecoder.Execute(SharedHolder128.Invoke(), stored));
                        if (license != null)
                        {
                            Holder053.Execute(request, license.ActivationId);
                            Holder0352.Execute(request, license.LicenseId);
                        }
                    }
                    // The enum is cast to its int value and wrapped in int?.
                    Holder124.Execute(request, new int?((int)this.status));
                }
                // keep goes by ref into Holder1332 and is reloaded from KeepUpToDate before its
                // next by-ref use.
                bool? keep = this.KeepUpToDate;
                if (Holder1332.Invoke(ref keep))
                {
                    AdditionalInfo additional = new AdditionalInfo();
                    keep = this.KeepUpToDate;
                    SharedHolder051.Execute(additional, Holder0672.Invoke(InternalHolder116.Invoke(ref keep)));
                    Holder1272.Execute(request, additional);
                }
                // MapperSwatch, given StringTable entry 6045, reshapes the version only when
                // SuffixCondition.Invoke returns true.
                string version = Holder0482.Invoke();
                if (SuffixCondition.Invoke())
                {
                    version = MapperSwatch.Invoke(version, StringTable.Get(6045));
                }
                ProtectedHolder91.Execute(request, version);
                // The JSON text goes through AesEncryptor.Secure with the session key as
                // passphrase, is read back as bytes and is turned into text by SingletonHolder149.
                string json = ProgressPalette.Invoke(request);
                // The passphrase on AesEncryptor.Secure must hold this call's session key before
                // the stream is processed.
                AesEncryptor.Secure.Passphrase = this.sessionKey;
                string payload = SingletonHolder149.Invoke(StreamUtil.ReadAll(AesEncryptor.Secure.Decrypt(StreamUtil.ToStream(json, TextEncodingHolder115.TextEncoding)), ConstantTable.Get(8544) != 0));
                string format = StringTable.Get(22509);
                // The array size and each slot index come from ConstantTable. payload and bundleId
                // are URL-encoded here, while encryptedKey was already encoded in
                // CreateEncryptedSessionKey.
                object[] args = ObjectArrayCreator.CreateArray(ConstantTable.Get(8548));
                args[ConstantTable.Get(8552)] = HttpDownloader.UrlEncode(payload);
                args[ConstantTable.Get(8556)] = HttpDownloader.UrlEncode(this.bundleId);
                args[ConstantTable.Get(8560)] = encryptedKey;
                args[ConstantTable.Get(8564)] = SharedHolder076.Invoke();
                return SingletonHolder72.Invoke(format, args);
            }
        }

        /// <summary>
        /// Builds the session key from the text of SingletonHolder043.Invoke(), passed through
        /// ProtectedHolder16 and InstanceHolder072, and stores it in sessionKey. It then turns the
        /// key into bytes, runs them through EncryptWithPublicKey and URL-encodes the result for
        /// the request arguments.
        /// </summary>
        private string CreateEncryptedSessionKey()
        {
            this.sessionKey = InstanceHolder072.Execute(ProtectedHolder16.Execute(SingletonHolder043.Invoke().ToString(), StringTable.Get(412), string.Empty), ConstantTable.Get(8568), ConstantTable.Get(8572));
            return HttpDownloader.UrlEncode(EncryptWithPublicKey(ProtectedHolder82.Execute(SharedHolder128.Invoke(), this.sessionKey)));
        }

        /// <summary>
        /// Loads the key from InternalHolder118 into a new RsaProvider, processes the data with it
        /// through DefaultHolder75, and returns the bytes as text via SingletonHolder149.
        /// </summary>
        private string EncryptWithPublicKey(byte[] data)
        {
            RsaProvider provider = new RsaProvider();
            return SingletonHolder149.Invoke(DefaultHolder75.Execute(provider.FromKey(InternalHolder118.Invoke()), data, ConstantTable.Get(8576) != 0));
        }

        /// <summary>
        /// Turns the data into bytes the same way as the session key, decodes the signature text
        /// with Holder084, and then defers to the byte overload.
        /// </summary>
        public bool VerifySignature(string data, string signature)
        {
            return VerifySignature(ProtectedHolder82.Execute(SharedHolder128.Invoke(), data), Holder084.Invoke(signature));
        }

        /// <summary>
        /// Hashes the data with what Holder027 supplies and checks the signature against the key
        /// from InternalHolder118. The algorithm name set from StringTable must match that hash, or
        /// a valid signature will not verify.
        /// </summary>
        public bool VerifySignature(byte[] data, byte[] signature)
        {
            byte[] hash = ProtectedHolder93.Execute(Holder027.Invoke(), data);
            RsaProvider provider = new RsaProvider();
            RSAPKCS1SignatureDeformatter deformatter = SingletonHolder49.Invoke(provider.FromKey(InternalHolder118.Invoke()));
            BrushPalette.Execute(deformatter, StringTable.Get(13320));
            return InstanceHolder025.Execute(deformatter, hash, signature);
        }

        /// <summary>
        /// Builds a passphrase from the bundle identifier bytes with a SHA256 instance through
        /// Holder019, runs the data through AesEncryptor.Secure.Encrypt with it, and returns the
        /// output as text.
        /// </summary>
        internal string ComputeHash(byte[] data)
        {
            SHA256 sha = CacheHolder.Invoke();
            byte[] bundleBytes = ProtectedHolder82.Execute(SharedHolder128.Invoke(), InternalHolder89.Invoke());
            // The length passed is the full byte count of the bundle identifier, with the start
            // offset taken from ConstantTable.
            byte[] passphrase = Holder019.Execute(sha, bundleBytes, ConstantTable.Get(8664), (int)ByteArrayLength.GetLength(bundleBytes));
            Stream result = AesEncryptor.Secure.Encrypt(StreamUtil.ToStream(data), passphrase);
            return TextDecoder.Execute(SharedHolder128.Invoke(), StreamUtil.ReadAll(result, ConstantTable.Get(8668) != 0));
        }
    }
}
