/*
 * Describes the byte layout of a licence code as an ordered list of named sections. Add records
 * each section with the running total of the lengths added before it, which is its start, and then
 * grows that total. As a result, the order of the Add calls in the constructor fixes every
 * section's position and also CodeLength.
 */
using System;
using System.Collections.Generic;

namespace Valnenix.SLK
{
    /// <summary>
    /// Layout of a decrypted licence code: the sections in order, each packed as bytes, the
    /// AUTHENTICATION section (the first 4 bytes of the SHA1 of all other bytes) last.
    /// </summary>
    public class LicenseCodeProcessorConfiguration
    {
        private readonly List<LicenseCodeSectionInfo> sections = new List<LicenseCodeSectionInfo>();
        private int codeLength;

        public LicenseCodeProcessorConfiguration()
        {
            Add("Edition", 4);
            Add("Version Compatibility", 1);
            Add("Version Compatibility Minor", 1);
            Add("License ID", 16);
            Add("Licensed Agents", 2);
            Add("Licensed Mailboxes", 4);
            Add("Online Authorization", 1);
            Add("Licensed Subscription Enforcement", 1);
            Add("License Start Date", 8);
            Add("Licensed Subscription", 2);
            // The sections total 44 bytes: Edition starts at 0, License ID at 6, License Start
            // Date at 30 and this last section at 40.
            Add("AUTHENTICATION", 4);
        }

        internal int CodeLength
        {
            get { return codeLength; }
        }

        internal LicenseCodeSectionInfo GetSectionInfo(string title)
        {
            foreach (var section in sections)
            {
                // A case-insensitive linear search: the first matching title wins, and an unknown
                // title throws.
                if (string.Equals(section.Title, title, StringComparison.OrdinalIgnoreCase))
                {
                    return section;
                }
            }
            throw new ArgumentException("Unknown licence code section: " + title, "title");
        }

        private void Add(string title, int length)
        {
            sections.Add(new LicenseCodeSectionInfo(title, codeLength, length));
            codeLength += length;
        }
    }
}
