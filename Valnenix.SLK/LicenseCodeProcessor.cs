using System;
using System.IO;
using System.Security.Cryptography;

namespace Valnenix.SLK
{
    /// <summary>
    /// Reads a licence key: "&lt;product name&gt;-&lt;code&gt;", the code written in the characters
    /// 23456789ABCDEFGHJKLMNPQRSTUVWXYZ (5 bits each; dashes and spaces between groups are
    /// ignored). The code's bytes, decrypted with the Cryptor, hold the sections that
    /// LicenseCodeProcessorConfiguration lays out.
    /// </summary>
    public class LicenseCodeProcessor
    {
        private const char ProductSeparator = '-';
        private const string CodeAlphabet = "23456789ABCDEFGHJKLMNPQRSTUVWXYZ";

        private readonly LicenseCodeProcessorConfiguration configuration;
        private string encryptedCode;
        private Cryptor cryptor;
        private byte[] code;

        public LicenseCodeProcessor(LicenseCodeProcessorConfiguration configuration)
        {
            this.configuration = configuration;
        }

        /// <summary>
        /// Removes the product name and its separator from the front of the key and returns the
        /// name. FormatException when there is no product name or no code after it.
        /// </summary>
        public static string PopProductNameFromCode(ref string code)
        {
            int separator = code.IndexOf(ProductSeparator);
            if (separator <= 0 || separator == code.Length - 1)
            {
                throw new FormatException("The licence key does not start with a product name.");
            }
            string productName = code.Substring(0, separator).Trim();
            code = code.Substring(separator + 1);
            return productName;
        }

        public static LicenseCodeSectionInfo GetCodeSectionInfo(string section)
        {
            return new LicenseCodeProcessorConfiguration().GetSectionInfo(section);
        }

        public string EncryptedLicenseCode
        {
            set
            {
                encryptedCode = value;
                code = null;
            }
        }

        public void InitEncryption(byte[] keyMaterial, Cryptor.HashType hashType, Cryptor.EncryptionType encryptionType)
        {
            cryptor = new Cryptor(keyMaterial, hashType, encryptionType);
        }

        /// <summary>
        /// Decodes and decrypts the code. FormatException for a character outside the code
        /// alphabet or a code too short for the layout.
        /// </summary>
        public void DecryptCode()
        {
            if (null == cryptor || null == encryptedCode)
            {
                throw new InvalidOperationException("No licence code or encryption to decrypt it with.");
            }
            byte[] decrypted = cryptor.Transform(Decode(encryptedCode));
            if (decrypted.Length < configuration.CodeLength)
            {
                throw new FormatException("The licence code is too short.");
            }
            code = decrypted;
        }

        public void CloseEncryption()
        {
            cryptor = null;
        }

        /// <summary>
        /// True when the named section holds the start of the SHA1 of every other byte of the
        /// layout.
        /// </summary>
        public bool VerifyChecksum(string section)
        {
            ThrowIfNotDecrypted();
            LicenseCodeSectionInfo info = configuration.GetSectionInfo(section);
            var hashed = new byte[configuration.CodeLength - info.Length];
            Array.Copy(code, 0, hashed, 0, info.Offset);
            Array.Copy(code, info.Offset + info.Length, hashed, info.Offset, configuration.CodeLength - info.Offset - info.Length);

            byte[] hash;
            using (var sha1 = SHA1.Create())
            {
                hash = sha1.ComputeHash(hashed);
            }
            for (int i = 0; i < info.Length; i++)
            {
                if (hash[i] != code[info.Offset + i])
                {
                    return false;
                }
            }
            return true;
        }

        public object ReadData(string section)
        {
            return ReadData(section, true, false);
        }

        /// <summary>
        /// The section's value (byte, ushort, uint, long or byte[] by its length). The whole code
        /// is encrypted, so every section is read from the decrypted code; with performValidation
        /// the code's checksum must hold (InvalidDataException otherwise).
        /// </summary>
        public object ReadData(string section, bool encrypted, bool performValidation)
        {
            ThrowIfNotDecrypted();
            if (performValidation && !VerifyChecksum("AUTHENTICATION"))
            {
                throw new InvalidDataException("The licence code checksum does not match.");
            }

            LicenseCodeSectionInfo info = configuration.GetSectionInfo(section);
            switch (info.Length)
            {
                case 1: return code[info.Offset];
                case 2: return BitConverter.ToUInt16(code, info.Offset);
                case 4: return BitConverter.ToUInt32(code, info.Offset);
                case 8: return BitConverter.ToInt64(code, info.Offset);
                default:
                    var bytes = new byte[info.Length];
                    Array.Copy(code, info.Offset, bytes, 0, info.Length);
                    return bytes;
            }
        }

        private void ThrowIfNotDecrypted()
        {
            if (null == code)
            {
                throw new InvalidOperationException("The licence code has not been decrypted.");
            }
        }

        private static byte[] Decode(string text)
        {
            int buffer = 0, count = 0;
            var bytes = new System.Collections.Generic.List<byte>();
            foreach (char c in text.ToUpperInvariant())
            {
                if ('-' == c || char.IsWhiteSpace(c))
                {
                    continue;
                }
                int value = CodeAlphabet.IndexOf(c);
                if (value < 0)
                {
                    throw new FormatException("The licence code holds an invalid character.");
                }
                buffer = (buffer << 5) | value;
                count += 5;
                if (count >= 8)
                {
                    count -= 8;
                    bytes.Add((byte)(buffer >> count));
                    buffer &= (1 << count) - 1;
                }
            }
            return bytes.ToArray();
        }
    }
}
