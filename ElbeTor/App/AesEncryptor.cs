/*
 * Encrypts and decrypts whole streams with AES in one of two shared configurations: Instance uses
 * CBC with PKCS7 padding, and Secure uses CFB and leaves the provider's padding unset. Each public
 * method reads the input into a byte array, passes it to the byte-array Transform through a
 * CryptoStream into memory, and wraps the result in a new stream. Errors are logged and returned
 * as an empty stream instead of being thrown. Passphrase is mutable state on a shared object, so
 * setting it changes the result for every caller of that instance.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace App
{
    internal class AesEncryptor
    {
        private static AesEncryptor instance;

        private static AesEncryptor secureInstance;
        private string passphrase = "MiroTraDefaultPasswd";
        private CipherMode cipherMode = CipherMode.CBC;
        /// <summary>
        /// Nullable so that a configuration can skip setting Padding and keep the provider's
        /// default.
        /// </summary>
        private PaddingMode? paddingMode = PaddingMode.PKCS7;

        /// <summary>
        /// Both shared instances are built once, before the first use of either property.
        /// </summary>
        static AesEncryptor()
        {
            instance = new AesEncryptor();
            // Only the mode and padding differ from Instance, and the passphrase is the same
            // default.
            AesEncryptor secure = new AesEncryptor() { cipherMode = CipherMode.CFB };
            secure.paddingMode = null;
            secureInstance = secure;
        }

        public static AesEncryptor Instance
        {
            get
            {
                return instance;
            }
        }

        public static AesEncryptor Secure
        {
            get
            {
                return secureInstance;
            }
        }

        public string Passphrase
        {
            get
            {
                return passphrase;
            }
            set
            {
                passphrase = value;
            }
        }

        /// <summary>
        /// An empty stream is returned both on failure and for empty plaintext, so callers cannot
        /// tell the two apart.
        /// </summary>
        public Stream Decrypt(Stream input)
        {
            try
            {
                byte[] data = StreamUtil.ReadAllBytes(input, true);
                return new MemoryStream(Transform(data, passphrase, true));
            }
            catch (Exception ex)
            {
                Logger.Error(new Exception("Decrypt data error", ex));
                return new MemoryStream();
            }
        }

        public Stream Encrypt(Stream input)
        {
            try
            {
                byte[] data = StreamUtil.ReadAllBytes(input, true);
                return StreamUtil.ToStream(Transform(data, passphrase, false));
            }
            catch (Exception ex)
            {
                Logger.Error(new Exception("Encrypt data error", ex));
                return new MemoryStream();
            }
        }

        /// <summary>
        /// The given bytes go straight to the byte-array Transform, so Passphrase is ignored here.
        /// </summary>
        public Stream Encrypt(Stream input, byte[] key)
        {
            try
            {
                byte[] data = StreamUtil.ReadAllBytes(input, true);
                return StreamUtil.ToStream(Transform(data, key, false));
            }
            catch (Exception ex)
            {
                Logger.Error(new Exception("Encrypt data error", ex));
                return new MemoryStream();
            }
        }

        /// <summary>
        /// The key argument becomes the IV. Its length must equal BlockSize / 8, which is 16 bytes,
        /// or the IV assignment throws into the caller's catch.
        /// </summary>
        private byte[] Transform(byte[] data, byte[] key, bool decrypt)
        {
            byte[] rgbKey = new byte[32];
            AesCryptoServiceProvider aesCryptoServiceProvider = new AesCryptoServiceProvider();
            aesCryptoServiceProvider.BlockSize = 128;
            aesCryptoServiceProvider.KeySize = 256;
            aesCryptoServiceProvider.Key = rgbKey;
            aesCryptoServiceProvider.IV = key;
            aesCryptoServiceProvider.Mode = cipherMode;
            if (paddingMode.HasValue)
            {
                aesCryptoServiceProvider.Padding = paddingMode.Value;
            }
            MemoryStream memoryStream = new MemoryStream();
            ICryptoTransform transform = decrypt ? aesCryptoServiceProvider.CreateDecryptor() : aesCryptoServiceProvider.CreateEncryptor();
            // Write mode pushes the transformed bytes into memoryStream as data is written.
            CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write);
            cryptoStream.Write(data, 0, data.Length);
            // Emits the last block, with its padding when that applies. Without it, the tail of
            // the output would be missing.
            cryptoStream.FlushFinalBlock();
            return StreamUtil.ReadAllBytes(memoryStream, true);
        }

        private byte[] Transform(byte[] data, string password, bool decrypt)
        {
            // For example, a 16-character ASCII passphrase gives 16 UTF-8 bytes, which matches the
            // IV length Transform needs.
            byte[] passwordBytes = new UTF8Encoding().GetBytes(password);
            return Transform(data, passwordBytes, decrypt);
        }
    }
}
