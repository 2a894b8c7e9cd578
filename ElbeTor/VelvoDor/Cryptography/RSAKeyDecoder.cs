using System;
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
            var reader = new AsnParser(Convert.FromBase64String(body.ToString()));
            reader.NextSequence();
            if (reader.NextIs(0x30))
            {
                // SubjectPublicKeyInfo: algorithm identifier, then the PKCS#1 key in a bit string
                reader.Next(0x30);
                reader = new AsnParser(reader.Next(0x03), 1);
                reader.NextSequence();
            }
            var parameters = new RSAParameters
            {
                Modulus = Unsigned(reader.NextInteger()),
                Exponent = Unsigned(reader.NextInteger())
            };
            var rsa = new RSACryptoServiceProvider();
            rsa.ImportParameters(parameters);
            return rsa;
        }

        private static byte[] Unsigned(byte[] value)
        {
            int skip = 0;
            while (skip < value.Length - 1 && value[skip] == 0)
                skip++;
            var result = new byte[value.Length - skip];
            Array.Copy(value, skip, result, 0, result.Length);
            return result;
        }
    }
}
