/*
 * Parses one fixed-layout license record out of a byte array. A 142-byte base area holds a format
 * version, an install date, a duration in a 16-bit field and a UTF-16 text field. When the
 * enforcement type is PowerControlsCls, the constructor also reads two quota counters and keeps
 * the variable quota bytes that follow. The constructor does all the parsing and throws on bad
 * input. IsValid and the read-only properties then only expose the stored fields. The CLS-only
 * accessors throw for every other enforcement type.
 */
using LannoNex.Diagnostics;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LannoNex.General;

namespace Valnenix.CLM.CLS.Hasp
{
    class HaspData
    {
        /// <summary>
        /// Decides in the constructor whether the CLS quota fields are parsed, and the CLS
        /// accessors check it again on every call.
        /// </summary>
        private HaspWrapper.EnforcementType enforcementType;

        // Confirmey and CLS specific
        private String sln;
        protected UInt16 duration;
        protected System.DateTime dateTime;

        // Confirmey specific
        protected UInt16 version;

        // CLS specific
        private int clsQuotaTotalByteCount;
        private int clsQuotaUsedByteCount;
        /// <summary>
        /// Holds the CLS quota bytes actually in use. It stays null for non-CLS records.
        /// </summary>
        private List<byte> clsData;

        /// <summary>
        /// Layout from startIndex: version UInt16 at +0, year UInt16 at +2, month byte at +4, day
        /// byte at +5, duration UInt16 at +6, 130 bytes of UTF-16 text at +8, and for CLS the total
        /// quota at +138 and the used quota at +140. BitConverter reads in the machine's byte
        /// order.
        /// </summary>
        internal HaspData(
            HaspWrapper.EnforcementType enforcementType,
            Byte[] bytes, int startIndex)
        {
            const String TRACE_METHOD_NAME = "HaspData::HaspData";
            Logger.MethodStart(TRACE_METHOD_NAME, enforcementType, bytes, startIndex);

            this.enforcementType = enforcementType;

            try
            {
                this.version = System.BitConverter.ToUInt16(bytes, startIndex);
                // Only format 1 is accepted, so any other version stops parsing before the other
                // fields are read.
                if (version != 1) throw new HaspException(Aladdin.HASP.HaspStatus.InvalidFormat);

                UInt16 year = System.BitConverter.ToUInt16(bytes, startIndex + 2);
                UInt16 month = bytes[startIndex + 4];
                UInt16 day = bytes[startIndex + 5];
                // A month or day of zero, or any impossible date, makes DateTime throw
                // ArgumentOutOfRangeException out of the constructor.
                this.dateTime = new System.DateTime(year, month, day);

                this.duration = System.BitConverter.ToUInt16(bytes, startIndex + 6);

                System.Text.Encoding encoding = System.Text.Encoding.Unicode;
                // 130 bytes decode to 65 UTF-16 characters. Leading and trailing NUL padding is
                // trimmed away.
                this.sln = encoding.GetString(bytes, startIndex + 8, 130).Trim('\0');

                if (HaspWrapper.EnforcementType.PowerControlsCls == this.enforcementType)
                {
                    this.clsQuotaTotalByteCount = System.BitConverter.ToUInt16(bytes, startIndex + 138);
                    this.clsQuotaUsedByteCount = System.BitConverter.ToUInt16(bytes, startIndex + 140);

                    // Copies the whole array, not just from startIndex, and then strips the
                    // 142-byte base area. Example: the array is 142 + 100 bytes, total is 100 and
                    // used is 40. The second RemoveRange drops 60 bytes from index 40, which
                    // leaves exactly 40 bytes. If used exceeds total, the negative count throws.
                    this.clsData = new List<byte>(bytes);

                    // remove the confimey hasp field of 142 bytes
                    clsData.RemoveRange(0, 142);

                    // cut the quota to the length actually being used
                    clsData.RemoveRange(clsQuotaUsedByteCount, clsQuotaTotalByteCount - clsQuotaUsedByteCount);
                }

            }
            finally
            {
                // Runs in finally, so the end of the method is logged even when parsing throws.
                Logger.MethodEnd(TRACE_METHOD_NAME);
            }
        }

        internal virtual Boolean IsValid()
        {
            const String TRACE_METHOD_NAME = "HaspData::IsValid";
            Logger.MethodStart(TRACE_METHOD_NAME);

            Boolean result = false;
            // The constructor already rejects any version but 1. For a constructed record this
            // test therefore depends in practice on duration not exceeding 9999.
            if (this.version >= 1 && this.duration <= 9999)
            {
                result = true;
            }

            Logger.MethodEnd(TRACE_METHOD_NAME, result);
            return result;
        }

        internal UInt16 Version
        {
            get { return version; }
        }

        internal System.DateTime InstallDate
        {
            get { return dateTime; }
        }

        internal UInt16 Duration
        {
            get { return duration; }
        }

        internal String Sln
        {
            get { return sln; }
        }

        internal Int32 ClsQuotaTotalByteCount
        {
            get
            {
                if (HaspWrapper.EnforcementType.PowerControlsCls != this.enforcementType)
                {
                    throw new InvalidOperationException("ClsQuotaTotalByteCount invalid for non-cls hasp.");
                }

                return clsQuotaTotalByteCount;
            }
        }

        internal ReadOnlyCollection<Byte> ClsQuotaData
        {
            get
            {
                if (HaspWrapper.EnforcementType.PowerControlsCls != this.enforcementType)
                {
                    throw new InvalidOperationException("ClsQuotaData invalid for non-cls hasp.");
                }

                return this.clsData.AsReadOnly();
            }
        }
    }
}
