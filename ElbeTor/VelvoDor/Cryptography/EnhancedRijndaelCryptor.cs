/*
 * Encrypts and decrypts whole streams with Rijndael at a 128-bit block size. Each public method
 * copies the input stream to an array, runs it through CryptoCore and wraps the output in a new
 * stream; failures are traced and become an empty stream. The static constructor builds two shared
 * instances: DefaultCryptor in ECB with PKCS7 padding, and DefaultCryptorV2 in CBC with the
 * provider's default padding.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using ElbeTor.VelvoDor.WinInterop;

namespace ElbeTor.VelvoDor.Cryptography
{
  class EnhancedRijndaelCryptor
  {
    /// <summary>
    /// Used by Encrypt and Decrypt(Stream) after UTF-8 encoding, so it must encode to 16, 24 or 32
    /// bytes; for example 32 ASCII characters give a 256-bit key.
    /// </summary>
    private string key = "YOUR-32-CHARACTER-ENCRYPTION-KEY";

    private CipherMode _cipherMode = CipherMode.ECB;
    /// <summary>
    /// Null leaves the RijndaelManaged default padding in place instead of setting one.
    /// </summary>
    private PaddingMode? _paddingMode = PaddingMode.PKCS7;

    private static EnhancedRijndaelCryptor defaultCryptor;

    private static EnhancedRijndaelCryptor defaultCryptorV2;

    public static EnhancedRijndaelCryptor DefaultCryptor
    {
      get { return defaultCryptor; }
    }

    public static EnhancedRijndaelCryptor DefaultCryptorV2
    {
      get { return defaultCryptorV2; }
    }

    static EnhancedRijndaelCryptor()
    {
      defaultCryptor = new EnhancedRijndaelCryptor();
      defaultCryptorV2 = new EnhancedRijndaelCryptor()
      {
        _cipherMode = CipherMode.CBC,
        _paddingMode = null
      };
    }

    public string Key
    {
      get
      {
        return key;
      }
      set
      {
        key = value;
      }
    }

    /// <summary>
    /// An empty returned stream can mean failure as well as empty input; the error goes only to the
    /// trace.
    /// </summary>
    public Stream Encrypt(Stream original)
    {
      try
      {
        var oiriginalBuffer = StreamHelper.ConvertToArray(original, true);
        return new MemoryStream(CryptoCore(oiriginalBuffer, key, true));
      }
      catch (Exception e)
      {
        System.Diagnostics.Trace.TraceError("Could not Encrypt ERC. Details:" + e);
        return new MemoryStream();
      }
    }

    public Stream Decrypt(Stream original)
    {
      try
      {
        var oiriginalBuffer = StreamHelper.ConvertToArray(original, true);
        return StreamHelper.ConvertToMemoryStream(CryptoCore(oiriginalBuffer, key, false));
      }
      catch (Exception e)
      {
        System.Diagnostics.Trace.TraceError("Could not Decrypt ERC Details:" + e);
        return new MemoryStream();
      }
    }

    /// <summary>
    /// Uses the given bytes directly as the key, bypassing Key, so they must be a legal key length.
    /// </summary>
    public Stream Decrypt(Stream original, byte[] password)
    {
      try
      {
        var oiriginalBuffer = StreamHelper.ConvertToArray(original, true);
        return StreamHelper.ConvertToMemoryStream(CryptoCore(oiriginalBuffer, password, false));
      }
      catch (Exception e)
      {
        System.Diagnostics.Trace.TraceError("Could not Decrypt ERC Details:" + e);
        return new MemoryStream();
      }
    }


    private byte[] CryptoCore(byte[] data, byte[] password, bool encrypt)
    {
      // One block of zeros serves as the IV in both directions, so encryptor and decryptor agree
      // without storing an IV; ECB ignores it.
      byte[] zeroIv = new byte[16];
      var cryptor = new RijndaelManaged();
      cryptor.BlockSize = 128;
      cryptor.KeySize = 256;
      cryptor.IV = zeroIv;
      cryptor.Key = password;
      cryptor.Mode = _cipherMode;

      if (_paddingMode.HasValue)
      {
        cryptor.Padding = _paddingMode.Value;
      }
      MemoryStream ms = new MemoryStream();
      ICryptoTransform cryptoTransform = encrypt ? cryptor.CreateEncryptor() : cryptor.CreateDecryptor();
      CryptoStream cryptoStream = new CryptoStream(ms, cryptoTransform, CryptoStreamMode.Write);

      cryptoStream.Write(data, 0, data.Length);
      // FlushFinalBlock emits the last block, adding padding when encrypting and removing it when
      // decrypting; without it the end of the output is missing.
      cryptoStream.FlushFinalBlock();

      return StreamHelper.ConvertToArray(ms, true);
    }

    private byte[] CryptoCore(byte[] data, string password, bool encrypt)
    {
      var passwordBytes = Encoding.UTF8.GetBytes(password);
      return CryptoCore(data, passwordBytes, encrypt);
      
    }

  }
}
