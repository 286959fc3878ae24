/*
 * Encrypts a byte array with AES under a key derived from a password with Rfc2898DeriveBytes
 * (PBKDF2) and returns Base64 text. The text is the salt, then the IV, then the ciphertext. The
 * parameterless constructor fills the public settings from constants, and the one-argument Encrypt
 * passes those settings to the full overload.
 */
namespace Valnenix.CLM.CLS
{
    using System;
    using System.IO;
    using System.Security.Cryptography;

    /// <summary>
    /// Class that provides encryption/decryption functionality for the legacy license format.
    /// </summary>
    public class LicenseKeyIDCryptor
    {
        private const string LICENSE_ENCRYPTION_PASSWORD = "<LICENSE_ID_PASSWORD>";
        /// <summary>
        /// The salt length in bytes; Rfc2898DeriveBytes generates a random salt of this size on
        /// each call.
        /// </summary>
        private const int SALT_SIZE = 20;

        /// <summary>
        /// The key length in bytes; 32 selects AES-256.
        /// </summary>
        private const int KEY_SIZE = 32;
        private const int NUMBER_OF_HASH_ITERATIONS = 10000;

        /// <summary>
        /// Password used for crypto.
        /// </summary>
        public string Password { get; private set; }

        /// <summary>
        /// Rfc2898 salt size.
        /// </summary>
        public int SaltSize { get; private set; }

        /// <summary>
        /// Key size.
        /// </summary>
        public int KeySize { get; private set; }

        /// <summary>
        /// Number of iterations for the Rfc2898 algorithm.
        /// </summary>
        public int NumberOfHashIterations { get; private set; }

        /// <summary>
        /// Create a new LicenseKeyIDCryptor object.
        /// </summary>
        public LicenseKeyIDCryptor()
        {
            this.Password = LICENSE_ENCRYPTION_PASSWORD;
            this.SaltSize = SALT_SIZE;
            this.KeySize = KEY_SIZE;
            this.NumberOfHashIterations = NUMBER_OF_HASH_ITERATIONS;
        }

        /// <summary>
        /// Encrypt the specified bytes using AES
        /// </summary>
        /// <param name="bytesToEncrypt">Bytes to encrypt.</param>
        /// <returns>String representing the new encrypted bytes.</returns>
        public string Encrypt(byte[] bytesToEncrypt)
        {
            return Encrypt(bytesToEncrypt, this.Password, this.SaltSize, this.KeySize, this.NumberOfHashIterations);
        }

        /// <summary>
        /// Encrypt the given bytes
        /// </summary>
        /// <param name="bytesToEncrypt">Bytes to encrypt</param>
        /// <param name="password">Password used to seed RFCE2898 algorithm</param>
        /// <param name="saltSize">Size of the RFC2898 salt</param>
        /// <param name="keySize">Size of the key</param>
        /// <param name="iterations">Number of iterations</param>
        /// <returns>String representing the encrypted bytes.</returns>
        public string Encrypt(byte[] bytesToEncrypt, string password, int saltSize, int keySize, int iterations)
        {
            // This constructor overload generates its own random salt of saltSize bytes and
            // derives with HMAC-SHA1.
            var rfc2898 = new Rfc2898DeriveBytes(password, saltSize, iterations);
            byte[] rfc2898Salt = rfc2898.Salt;
            // keySize must be a length AES accepts (16, 24 or 32); any other length throws when
            // the Key is set.
            byte[] aesKey = rfc2898.GetBytes(keySize);

            return EncryptBytes(bytesToEncrypt, aesKey, rfc2898Salt);
        }

        private static string EncryptBytes(byte[] serializedBytes, byte[] aesKey, byte[] rfc2898Salt)
        {
            using (var aesProvider = Aes.Create())
            {
                aesProvider.Padding = PaddingMode.PKCS7;
                aesProvider.Key = aesKey;
                // A fresh IV is made on each call; Aes uses CBC mode by default, with a 16-byte
                // IV.
                aesProvider.GenerateIV();

                byte[] encryptedBytes;

                using (var encryptedStream = new MemoryStream())
                {
                    using (var cryptoStream = new CryptoStream(encryptedStream, aesProvider.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        // Disposing the CryptoStream writes the final padded block, which is why
                        // ToArray comes after this using block.
                        cryptoStream.Write(serializedBytes, 0, serializedBytes.Length);
                    }

                    encryptedBytes = encryptedStream.ToArray();

                    // For a 16-byte Guid the layout is 20 bytes of salt, then 16 of IV, then 32 of
                    // ciphertext, because PKCS7 adds a full block. That is 68 bytes, or 92 Base64
                    // characters, and decryption has to split at the same offsets.
                    var saltAndEncrypted = new byte[rfc2898Salt.Length + aesProvider.IV.Length + encryptedBytes.Length];

                    rfc2898Salt.CopyTo(saltAndEncrypted, 0);
                    aesProvider.IV.CopyTo(saltAndEncrypted, rfc2898Salt.Length);
                    encryptedBytes.CopyTo(saltAndEncrypted, aesProvider.IV.Length + rfc2898Salt.Length);

                    return Convert.ToBase64String(saltAndEncrypted);
                }
            }
        }
    }
}
