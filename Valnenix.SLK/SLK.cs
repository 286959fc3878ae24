using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Valnenix.SLK
{
    /// <summary>
    /// Reads a licence file: INI-style sections ("[Title]" then its lines). Encrypted lines are
    /// Base64 of the line's UTF-8 bytes run through the Cryptor set up by InitEncryption. The
    /// [AUTHENTICATION] section holds one line, the SHA1 (hex) of every other section in file
    /// order, each written as "[Title]\n" followed by its lines, each ending in "\n".
    /// </summary>
    public class SLK
    {
        private const string ChecksumSectionTitle = "AUTHENTICATION";

        private readonly List<KeyValuePair<string, List<string>>> sections = new List<KeyValuePair<string, List<string>>>();
        private Cryptor cryptor;

        /// <summary>
        /// Reads the file. FileNotFoundException when it is absent; InvalidDataException when a
        /// line stands outside any section.
        /// </summary>
        public void Open(string path)
        {
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("Licence file not found.", path);
            }

            sections.Clear();
            List<string> current = null;
            foreach (string rawLine in File.ReadAllLines(path, Encoding.UTF8))
            {
                string line = rawLine.Trim();
                if (0 == line.Length || line.StartsWith(";", StringComparison.Ordinal))
                {
                    continue;
                }
                if (line.StartsWith("[", StringComparison.Ordinal) && line.EndsWith("]", StringComparison.Ordinal))
                {
                    current = new List<string>();
                    sections.Add(new KeyValuePair<string, List<string>>(line.Substring(1, line.Length - 2).Trim(), current));
                    continue;
                }
                if (null == current)
                {
                    throw new InvalidDataException("Licence file line outside a section.");
                }
                current.Add(line);
            }
        }

        /// <summary>
        /// True when the [AUTHENTICATION] line matches the hash of the other sections.
        /// </summary>
        public bool VerifyChecksum()
        {
            List<string> stored = FindSection(ChecksumSectionTitle);
            if (null == stored || 1 != stored.Count)
            {
                return false;
            }

            var text = new StringBuilder();
            foreach (var section in sections)
            {
                if (IsTitle(section.Key, ChecksumSectionTitle))
                {
                    continue;
                }
                text.Append('[').Append(section.Key).Append("]\n");
                foreach (string line in section.Value)
                {
                    text.Append(line).Append('\n');
                }
            }

            byte[] hash;
            using (var sha1 = SHA1.Create())
            {
                hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(text.ToString()));
            }
            string computed = BitConverter.ToString(hash).Replace("-", "");
            return string.Equals(computed, stored[0], StringComparison.OrdinalIgnoreCase);
        }

        public void InitEncryption(byte[] keyMaterial, Cryptor.HashType hashType, Cryptor.EncryptionType encryptionType)
        {
            cryptor = new Cryptor(keyMaterial, hashType, encryptionType);
        }

        public object ReadData(string sectionTitle, bool encrypted)
        {
            return ReadData(sectionTitle, encrypted, false);
        }

        /// <summary>
        /// Returns the section's lines as a string[]; an absent section gives an empty array, or
        /// InvalidDataException when performValidation is set.
        /// </summary>
        public object ReadData(string sectionTitle, bool encrypted, bool performValidation)
        {
            List<string> lines = FindSection(sectionTitle);
            if (null == lines)
            {
                if (performValidation)
                {
                    throw new InvalidDataException("Licence section [" + sectionTitle + "] not found.");
                }
                return new string[0];
            }

            if (!encrypted)
            {
                return lines.ToArray();
            }
            if (null == cryptor)
            {
                throw new InvalidOperationException("Encryption has not been initialised.");
            }

            var result = new string[lines.Count];
            for (int i = 0; i < lines.Count; i++)
            {
                result[i] = Encoding.UTF8.GetString(cryptor.Transform(Convert.FromBase64String(lines[i])));
            }
            return result;
        }

        private List<string> FindSection(string title)
        {
            foreach (var section in sections)
            {
                if (IsTitle(section.Key, title))
                {
                    return section.Value;
                }
            }
            return null;
        }

        private static bool IsTitle(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }
    }
}
