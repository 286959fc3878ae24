/*
 * Reads and writes the 12-byte header that precedes the records: two marker bytes 'K' and 'O', a
 * UInt16 record count at offset 2, a UInt32 total size at 4 and a UInt32 sequence at 8. The
 * constructor parses the header and rejects it unless IsKoHeader holds. Callers can then change
 * the count, size and sequence through the setters and serialize the header again with ToBytes.
 */
using Aladdin.HASP;
using LannoNex.Diagnostics;
using System;

namespace Valnenix.CLM.CLS.Hasp
{
    class HaspHeader
    {
        internal const UInt16 HeaderSize = 12;

        private UInt16 recordCount;
        private UInt32 totalSize;
        private UInt32 sequence;

        /// <summary>
        /// These defaults are always overwritten by the constructor, the only one, with the first
        /// two input bytes.
        /// </summary>
        private byte id1 = (byte)'K';
        private byte id2 = (byte)'O';

        /// <summary>
        /// Throws HaspException with FeatureNotFound when the markers differ or the record count is
        /// 65535. The array must hold at least 12 bytes, or BitConverter throws first.
        /// </summary>
        internal HaspHeader(Byte[] bytes)
        {
            const String TRACE_METHOD_NAME = "HaspHeader::HaspHeader";
            Logger.MethodStart(TRACE_METHOD_NAME, bytes);

            this.id1 = bytes[0];
            this.id2 = bytes[1];
            this.recordCount = BitConverter.ToUInt16(bytes, 2);
            this.totalSize = BitConverter.ToUInt32(bytes, 4);
            this.sequence = BitConverter.ToUInt32(bytes, 8);

            if (!this.IsKoHeader()) throw new HaspException(Aladdin.HASP.HaspStatus.FeatureNotFound);

            Logger.MethodEnd(TRACE_METHOD_NAME);
        }

        internal Byte[] ToBytes()
        {
            const String TRACE_METHOD_NAME = "HaspHeader::ToBytes";
            Logger.MethodStart(TRACE_METHOD_NAME);

            // Always writes 'K' and 'O' rather than the stored marker bytes. The numeric fields go
            // out in the machine's byte order, mirroring how the constructor reads them.
            Byte[] buffer = new Byte[HaspHeader.HeaderSize];
            buffer[0] = (byte)'K';
            buffer[1] = (byte)'O';

            Array.Copy(
                BitConverter.GetBytes(this.recordCount),
                0, buffer, 2, 2);

            Array.Copy(
                BitConverter.GetBytes(this.totalSize),
                0, buffer, 4, 4);

            Array.Copy(
                BitConverter.GetBytes(this.sequence),
                0, buffer, 8, 4);

            Logger.MethodEnd(TRACE_METHOD_NAME, buffer);

            return buffer;
        }

        internal UInt16 RecordCount
        {
            get { return this.recordCount; }
            set { this.recordCount = value; }
        }

        internal UInt32 TotalSize
        {
            get { return this.totalSize; }
            set { this.totalSize = value; }
        }

        internal UInt32 Sequence
        {
            get { return this.sequence; }
            set { this.sequence = value; }
        }

        internal Boolean IsKoHeader()
        {
            const String TRACE_METHOD_NAME = "HaspHeader::IsKOHeader";
            Logger.MethodStart(TRACE_METHOD_NAME);

            // A record count of 65535 (all bits set) is rejected even when the markers match.
            Boolean result = (
                ((byte)'K' == this.id1)
                && ((byte)'O' == this.id2)
                && (this.recordCount != 65535));

            Logger.MethodEnd(TRACE_METHOD_NAME, result);

            return result;
        }
    }
}
