/*
 * Builds the encrypted, URL-encoded request body for a license server and checks and unpacks the
 * server's signed reply. Reading Value creates a fresh random keyword, encrypts it with the
 * configured public RSA key for the request, and uses the plain keyword as the symmetric key that
 * encrypts the JSON payload. For actions other than Activate, the stored license's ids and the
 * action number are added. A reply goes through ParseResponse to split data from signature, Verify
 * to check the signature against the same public key, and ParseData to decrypt the data with a key
 * derived from the bundle id.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using ElbeTor.AllaRo;
using System.IO;
using System.Management;
using System.Windows.Forms;
using ElbeTor.VelvoDor.InternetHelper;
using ElbeTor.VelvoDor.Cryptography;
using ElbeTor.VelvoDor.WinInterop;
using ElbeTor.VelvoDor.SystemInfo;
using Newtonsoft.Json;
using ElbeTor.DalriTor.Store;

namespace ElbeTor.DalriTor.InternetHelper
{
    using InternetHelper = ElbeTor.VelvoDor.InternetHelper.InternetHelper;

    class DataHelper
    {
        ActivationData data;

        /// <summary>
        /// Only Activate sends the activation key; every other action sends the numeric action and
        /// the stored license ids instead.
        /// </summary>
        DataHelperActions _action = DataHelperActions.Activate;

        string _activationKey;

        string _userName;

        string _userEmail;

        /// <summary>
        /// Null leaves out the additional block; true and false are sent as 1 and 0.
        /// </summary>
        bool? _keepUpToDate;

        internal bool? KeepUpToDate
        {
            get { return _keepUpToDate; }
            set { _keepUpToDate = value; }
		}

        internal DataHelperActions Action
        {
            get { return _action; }
        }

        internal DataHelper(string activationKey, string userName, string userEmail, DataHelperActions action = DataHelperActions.Activate)
        {
            _activationKey = activationKey;
            _userName = userName;
            _userEmail = userEmail;

            _action = action;
        }

        public string Value
        {
            get
            {
                // Must run before encryption, since GenerateKeyword sets the keyword field that
                // becomes the cryptor key below.
                string uniqueKeyword = GenerateKeyword();
                // Stored in a field and URL-encoded into the query string at the end.
                bundle_id = AllaRoSettings.ApplicationBundleId;
                // Empty name or email are turned into null, so an empty string and a missing value
                // are sent the same way.
                ActivationData jsonData = new ActivationData()
                {
                    key = _action == DataHelperActions.Activate ? _activationKey : null,
                    name = String.IsNullOrEmpty(_userName) ? null : _userName,
                    email = String.IsNullOrEmpty(_userEmail) ? null : _userEmail,
                    identifier1 = UUIDHelper.Value,
                    identifier2 = SIDHelper.Value
                };


                if (_action != DataHelperActions.Activate)
                {
                    // The stored license is UTF-8 JSON bytes; if none is stored or it parses to
                    // null, the ids stay unset but the action number is still sent.
                    var licenseStore =LicenseStore.Current.LoadLicense();

                    if (licenseStore != null)
                    {
                        var license = JsonConvert.DeserializeObject<LicenseData2>(Encoding.UTF8.GetString(licenseStore));
                        if(license != null)
                        {
                            jsonData.activation_id = license.activation_id;
                            jsonData.license_id = license.license_id;
                        }
                    }

                    jsonData.action = (int)_action;
                }

                if (KeepUpToDate != null)
                {
                    // Convert.ToInt32 maps true to 1 and false to 0.
                    jsonData.additional = new AdditionalActivationData() { keep_up_to_date = Convert.ToInt32((bool)KeepUpToDate) };
                }

                string version = AllaRoSettings.ApplicationVersion;
                // Beta builds get a suffix, so version "2.1" is sent as "2.1b".
                if (AllaRoSettings.IsBeta) version += "b";
                jsonData.version = version;

                var activationDataJSON = JsonConvert.SerializeObject(jsonData);

                // DefaultCryptorV2 is reached through the type, so its key is shared and holds the
                // keyword from the most recent Value read.
                EnhancedRijndaelCryptor.DefaultCryptorV2.Key = keyword;
                // JSON string to stream, encrypted, back to a byte array, then Base64.
                var encryptedData = Convert.ToBase64String(StreamHelper.ConvertToArray(EnhancedRijndaelCryptor.DefaultCryptorV2.Encrypt(StreamHelper.ConvertToMemoryStream(activationDataJSON)), true));
                // data and bundle_id are URL-encoded here, while the keyword was already
                // URL-encoded in GenerateKeyword and locales is inserted as is.
                return String.Format("data={0}&bundle_id={1}&keyword={2}&locales={3}&inout_proc=MiroTraV2", InternetHelper.UrlEncode(encryptedData),
                    InternetHelper.UrlEncode(bundle_id), uniqueKeyword, AllaRoSettings.Localization);
            }
        }

        string bundle_id;

        private string keyword;

        private string GenerateKeyword()
        {
            // A GUID string has 36 characters including 4 hyphens, so removing them leaves exactly
            // 32 hex characters, all kept by Substring.
            keyword = Guid.NewGuid().ToString().Replace("-", String.Empty).Substring(0, 32);
            // Returns the RSA-encrypted, Base64, URL-encoded keyword for the request, while the
            // plain keyword stays in the field for symmetric encryption.
            return InternetHelper.UrlEncode(EncryptDataUsingPublicKey(Encoding.UTF8.GetBytes(keyword)));
        }

        private string EncryptDataUsingPublicKey(byte[] dataToEncrypt)
        {
            RSAKeyDecoder decoder = new RSAKeyDecoder();
            return Convert.ToBase64String(decoder.DecodePEMKey(AllaRoSettings.PublicRSAKey).Encrypt(dataToEncrypt, true));
        }

        public bool Verify(string data, string signature)
        {
            // The signature must be Base64; Convert.FromBase64String throws FormatException
            // otherwise.
            return Verify(Encoding.UTF8.GetBytes(data), Convert.FromBase64String(signature));
        }

        public bool Verify(byte[] data, byte[] signature)
        {
            // The hash algorithm here must match the one set on the deformatter below, or valid
            // signatures fail to verify.
            byte[] hashedData = new SHA1Managed().ComputeHash(data);

            RSAKeyDecoder decoder = new RSAKeyDecoder();

            RSAPKCS1SignatureDeformatter RSADeformatter = new RSAPKCS1SignatureDeformatter(decoder.DecodePEMKey(AllaRoSettings.PublicRSAKey));
            RSADeformatter.SetHashAlgorithm("SHA1");

            return RSADeformatter.VerifySignature(hashedData, signature);
        }

        /// <summary>
        /// Expects a 0,1,2,3 marker, a 4-byte big-endian data length, the data, a 4-byte big-endian
        /// signature length, then the signature; Item1 is false with null arrays on any format
        /// failure.
        /// </summary>
        public Tuple<bool, byte[], byte[]> ParseResponse(MemoryStream response)
        {
            var headerIndex = StreamHelper.FindIndexOfSequence(response.ToArray(), new byte[] { 0, 1, 2, 3 });
            response.Seek(0, SeekOrigin.Begin);
            BinaryReader reader = new BinaryReader(response, Encoding.UTF8);
            // Skips whatever precedes the marker.
            reader.ReadBytes(headerIndex);
            var header = reader.ReadBytes(4);
            // Also catches a stream that ends before four marker bytes, because ReadBytes then
            // returns a shorter array.
            if (header.Length == 4 && header[0] == 0 && header[1] == 1 && header[2] == 2 && header[3] == 3)
            {
                byte[] dataLengthData = reader.ReadBytes(4);
                // The length is big-endian, so it is reversed for BitConverter on a little-endian
                // machine: bytes 00 00 01 00 become 00 01 00 00 and read as 256.
                Array.Reverse(dataLengthData);
                int dataLength = BitConverter.ToInt32(dataLengthData, 0);

                // A zero-length payload counts as failure.
                if (dataLength == 0) return new Tuple<bool, byte[], byte[]>(false, null, null);

                byte[] data = reader.ReadBytes(dataLength);

                byte[] signatureLengthData = reader.ReadBytes(4);
                Array.Reverse(signatureLengthData);
                int signatureLength = BitConverter.ToInt32(signatureLengthData, 0);

                // A zero-length signature also counts as failure, so a reply without a signature
                // never reaches Verify.
                if (signatureLength == 0) return new Tuple<bool, byte[], byte[]>(false, null, null);

                byte[] signature = reader.ReadBytes(signatureLength);

                return new Tuple<bool, byte[], byte[]>(true, data, signature);
            }
            return new Tuple<bool, byte[], byte[]>(false, null, null);
        }

        internal string ParseData(byte[] data)
        {
            // The reply key is the 32-byte SHA-256 of the UTF-8 bundle id, not the random keyword
            // used for the request.
            var enc = SHA256.Create();
            var bytes = Encoding.UTF8.GetBytes(AllaRoSettings.ApplicationBundleId);
            var key = enc.ComputeHash(bytes, 0, bytes.Length);

            return Encoding.UTF8.GetString(StreamHelper.ConvertToArray(EnhancedRijndaelCryptor.DefaultCryptorV2.Decrypt(StreamHelper.ConvertToMemoryStream(data), key), true));
        }
    }


    /// <summary>
    /// Shape of the stored license JSON; Value reads only activation_id and license_id from it.
    /// </summary>
    [JsonObject("license")]
    class LicenseData2
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "bundle_id")]
        public string bundle_id;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "activation_id")]
        public long? activation_id;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "license_id")]
        public long? license_id;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "name")]
        public string name;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "email")]
        public string email;

        /// <summary>
        /// Non-nullable, so when the JSON holds null for it, Ignore skips the value and it stays 0.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "order_date")]
        public Int32 order_date;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "activation_date")]
        public Int32 activation_date;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "expiration_date")]
        public Int32 expiration_date;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "expiration_version")]
        public string expiration_version;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "activation_tag")]
        public string activation_tag;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "beta_only")]
        public int? beta_only;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "subscription")]
        public int? subscription;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "subscription_update_date")]
        public int? subscription_update_date;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "subscription_expiration_date")]
        public int? subscription_expiration_date;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "last_connection_date")]
        public int? last_connection_date;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "hash2")]
        public string hash2;
    }
}
