/*
 * Verifies a DSA signature over a file's contents. The marker strings are stripped from a base64
 * public key, which DsaPublicKey then decodes into DSAParameters. The DER signature is turned into
 * the concatenated r and s bytes that DSASignatureDeformatter expects. The file is hashed with
 * SHA-1 and that digest is hashed again, so the signer must have signed the double hash. Any
 * exception makes either method return false, and IsKeyValid runs only the key-decoding step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

namespace App
{
    internal class DsaVerifier
    {
        private const string KeyMarker1 = "[key-marker-1]";
        private const string KeyMarker2 = "[key-marker-2]";
        private const string KeyMarker3 = "[key-marker-3]";
        private const string KeyMarker4 = "[key-marker-4]";
        private const string KeyMarker5 = "[key-marker-5]";

        public static bool VerifyFileSignature(string filePath, string signature, string publicKey)
        {
            try
            {
                byte[] rawData = Convert.FromBase64String(signature);
                // The markers must go before decoding, because FromBase64String throws on
                // non-base64 characters.
                DSAParameters dSAParameters = new DsaPublicKey(Convert.FromBase64String(publicKey.Replace(KeyMarker1, "").Replace(KeyMarker2, "").Replace(KeyMarker3, "").Replace(KeyMarker4, "").Replace(KeyMarker5, ""))).ToParameters();

                DerReader reader = new DerReader(rawData);
                // The signature is a DER SEQUENCE of two INTEGERs, r then s. The read order fixes
                // the byte order of signatureBytes.
                reader.ReadSequence();
                List<byte> bytes = new List<byte>(DsaPublicKey.Normalize(reader.ReadInteger()));
                bytes.AddRange(DsaPublicKey.Normalize(reader.ReadInteger()));
                byte[] signatureBytes = bytes.ToArray();

                CspParameters param = new CspParameters();
                param.ProviderType = 13;
                param.KeyNumber = 1;
                param.KeyContainerName = "MiroTra_";
                DSACryptoServiceProvider dsa = new DSACryptoServiceProvider(param);
                // The imported public key is not kept in the named container once dsa is cleared.
                dsa.PersistKeyInCsp = false;
                dsa.ImportParameters(dSAParameters);

                byte[] data;
                BinaryReader br = new BinaryReader(new FileStream(filePath, FileMode.Open, FileAccess.Read));
                try
                {
                    FileInfo dataFileInfo = new FileInfo(filePath);
                    // The length is cast to int, so this assumes the whole file fits in one array.
                    data = br.ReadBytes((int)dataFileInfo.Length);
                }
                finally
                {
                    if (br != null)
                        br.Close();
                }

                SHA1CryptoServiceProvider sha = new SHA1CryptoServiceProvider();
                byte[] dataHash = sha.ComputeHash(data);
                sha.Clear();

                SHA1CryptoServiceProvider sha2 = new SHA1CryptoServiceProvider();
                // The SHA-1 of the file's SHA-1 digest is what gets verified, not the digest
                // itself.
                byte[] hashOfHash = sha2.ComputeHash(dataHash);
                sha2.Clear();

                DSASignatureDeformatter df = new DSASignatureDeformatter(dsa);
                df.SetHashAlgorithm("SHA1");
                // This returns false when the signature does not match, while a malformed
                // signature throws into the catch and also yields false.
                bool result = df.VerifySignature(hashOfHash, signatureBytes);
                dsa.Clear();
                return result;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true if the key decodes and converts to DSAParameters, without testing it
        /// against any signature.
        /// </summary>
        public static bool IsKeyValid(string publicKey)
        {
            try
            {
                DSAParameters dSAParameters = new DsaPublicKey(Convert.FromBase64String(publicKey.Replace(KeyMarker1, "").Replace(KeyMarker2, "").Replace(KeyMarker3, "").Replace(KeyMarker4, "").Replace(KeyMarker5, ""))).ToParameters();

                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
