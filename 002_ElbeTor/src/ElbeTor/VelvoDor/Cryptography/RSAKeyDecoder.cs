using System;
using System.IO;
using System.Security.Cryptography;

namespace ElbeTor.VelvoDor.Cryptography
{
    /// <summary>
    /// Loads an RSA public key given as PEM text: "BEGIN PUBLIC KEY" (SubjectPublicKeyInfo) or
    /// "BEGIN RSA PUBLIC KEY" (PKCS#1). Only the public half is read.
    /// </summary>
    class RSAKeyDecoder
    {
        public RSACryptoServiceProvider DecodePEMKey(string pem)
        {
            var body = new System.Text.StringBuilder();
            foreach (var line in pem.Split('\n'))
            {
                var l = line.Trim();
                if (l.Length > 0 && !l.StartsWith("-----"))
                    body.Append(l);
            }
            var reader = new BinaryReader(new MemoryStream(Convert.FromBase64String(body.ToString())));
            ReadTag(reader, 0x30);
            if (reader.PeekChar() == 0x30)
            {
                // SubjectPublicKeyInfo: algorithm identifier, then the PKCS#1 key in a bit string
                reader.ReadBytes(ReadTag(reader, 0x30));
                ReadTag(reader, 0x03);
                reader.ReadByte();
                ReadTag(reader, 0x30);
            }
            var parameters = new RSAParameters
            {
                Modulus = ReadInteger(reader),
                Exponent = ReadInteger(reader)
            };
            var rsa = new RSACryptoServiceProvider();
            rsa.ImportParameters(parameters);
            return rsa;
        }

        private static int ReadTag(BinaryReader reader, byte tag)
        {
            if (reader.ReadByte() != tag)
                throw new CryptographicException("Unexpected DER tag in the public key.");
            int length = reader.ReadByte();
            if (length > 0x80)
            {
                int count = length & 0x7F;
                length = 0;
                for (int i = 0; i < count; i++)
                    length = (length << 8) | reader.ReadByte();
            }
            return length;
        }

        private static byte[] ReadInteger(BinaryReader reader)
        {
            var value = reader.ReadBytes(ReadTag(reader, 0x02));
            int skip = 0;
            while (skip < value.Length - 1 && value[skip] == 0)
                skip++;
            var result = new byte[value.Length - skip];
            Array.Copy(value, skip, result, 0, result.Length);
            return result;
        }
    }
}
