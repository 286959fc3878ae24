using System;
using System.Security.Cryptography;

namespace Valnenix.SLK
{
    /// <summary>
    /// Licence-data cipher: the key material is hashed with the named hash, and the hash keys the
    /// named stream cipher. Each call to Transform starts a fresh key stream, so one call encrypts
    /// or decrypts one item (a licence line or a licence code).
    /// </summary>
    public class Cryptor
    {
        public enum HashType
        {
            SHA1,
        }

        public enum EncryptionType
        {
            RC4,
        }

        private readonly byte[] key;

        public Cryptor(byte[] keyMaterial, HashType hashType, EncryptionType encryptionType)
        {
            if (null == keyMaterial)
            {
                throw new ArgumentNullException("keyMaterial");
            }
            if (HashType.SHA1 != hashType || EncryptionType.RC4 != encryptionType)
            {
                throw new NotSupportedException("Only SHA1 with RC4 is supported.");
            }
            using (var sha1 = SHA1.Create())
            {
                key = sha1.ComputeHash(keyMaterial);
            }
        }

        /// <summary>
        /// RC4 over data with a new key stream; the same call encrypts and decrypts.
        /// </summary>
        public byte[] Transform(byte[] data)
        {
            var s = new byte[256];
            for (int i = 0; i < 256; i++)
            {
                s[i] = (byte)i;
            }
            for (int i = 0, j = 0; i < 256; i++)
            {
                j = (j + s[i] + key[i % key.Length]) & 0xff;
                Swap(s, i, j);
            }

            var result = new byte[data.Length];
            for (int n = 0, i = 0, j = 0; n < data.Length; n++)
            {
                i = (i + 1) & 0xff;
                j = (j + s[i]) & 0xff;
                Swap(s, i, j);
                result[n] = (byte)(data[n] ^ s[(s[i] + s[j]) & 0xff]);
            }
            return result;
        }

        private static void Swap(byte[] s, int i, int j)
        {
            byte t = s[i];
            s[i] = s[j];
            s[j] = t;
        }
    }
}
