/*
 * Checks a file against a base64 DER-encoded DSA signature using a PEM public key, and separately
 * checks whether a PEM string parses as a DSA public key. Validate parses the key with
 * PemKeyParser, unpacks the signature with AsnParser, hashes the file twice with SHA-1 and passes
 * the result to a DSA deformatter; both methods turn any exception into false.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace ElbeTor.VelvoDor.Cryptography
{
  class DSAVerifier
  {
    /// <summary>
    /// Returns true only when the signature matches; a missing file, bad base64, an unparsable key
    /// or a wrong signature all land in the catch and give false.
    /// </summary>
    public static bool Validate(string path, string base64Signature, string publicKey)
    {
      try
      {
        string beginPublicKey = "-----BEGIN PUBLIC KEY-----";
        string endPublicKey = "-----END PUBLIC KEY-----";

        byte[] base64SignatureinArray = Convert.FromBase64String(base64Signature);

        // The PEM header and footer lines, line breaks and spaces are removed so only the base64
        // body is decoded into key bytes.
        var parser = new PemKeyParser(Convert.FromBase64String(publicKey.Replace(beginPublicKey, "").Replace(endPublicKey, "").Replace("\n", "").Replace("\r", "").Replace(" ", "")));
        DSAParameters dSAPublicKeyParameters = parser.ParseDSAPublicKey();
        AsnParser signatureParser = new AsnParser(base64SignatureinArray);
        signatureParser.NextSequence();
        // The signature is a SEQUENCE of two INTEGERs, r then s, joined here as r followed by s
        // for the deformatter; DER may prefix a 0x00 sign byte to an integer whose top bit is set,
        // which TrimLeadingZero is used to drop.
        var RSignature = PemKeyParser.TrimLeadingZero(signatureParser.NextInteger()).ToList();
        RSignature.AddRange(PemKeyParser.TrimLeadingZero(signatureParser.NextInteger()));

        byte[] signatureArray = RSignature.ToArray();
        CspParameters dsaCsp = new CspParameters() { ProviderType = 3, KeyNumber = 2, KeyContainerName = "DSA Test (OK to Delete)" };
        DSACryptoServiceProvider dSA = new DSACryptoServiceProvider(dsaCsp);

        // The key only verifies here, and this keeps it from staying in the named key container.
        dSA.PersistKeyInCsp = false;
        dSA.ImportParameters(dSAPublicKeyParameters);

        byte[] DocByteOriginal = null;
        using (BinaryReader reader = new BinaryReader(new FileStream(path, FileMode.Open, FileAccess.Read)))
        {
          FileInfo f = new FileInfo(path);
          DocByteOriginal = reader.ReadBytes((int)f.Length);
        }

        SHA1CryptoServiceProvider sha1b1 = new SHA1CryptoServiceProvider();
        var step1ByteArray = sha1b1.ComputeHash(DocByteOriginal);
        sha1b1.Clear();

        // The deformatter checks the signature against SHA-1 of the file's 20-byte SHA-1 digest,
        // so the signer must have signed that digest rather than the raw file.
        SHA1CryptoServiceProvider sha1b2 = new SHA1CryptoServiceProvider();
        var step2ByteArray = sha1b2.ComputeHash(step1ByteArray);
        sha1b2.Clear();

        //Verify
        DSASignatureDeformatter sd = new DSASignatureDeformatter(dSA);
        sd.SetHashAlgorithm("SHA1");

        var result = sd.VerifySignature(step2ByteArray, signatureArray);
        dSA.Clear();
        return result;
      }
      catch
      {
        return false;
      }
    }

    /// <summary>
    /// After the same PEM stripping as Validate, returns true only if the key bytes decode and
    /// parse as a DSA public key.
    /// </summary>
    public static bool IsDSAKeyValid(string publicKey)
    {
      try
      {
        string beginPublicKey = "-----BEGIN PUBLIC KEY-----";
        string endPublicKey = "-----END PUBLIC KEY-----";

        var parser = new PemKeyParser(Convert.FromBase64String(publicKey.Replace(beginPublicKey, "").Replace(endPublicKey, "").Replace("\n", "").Replace("\r", "").Replace(" ", "")));
        parser.ParseDSAPublicKey();
        return true;
      }
      catch
      {
        return false;
      }
    }
  }
}
