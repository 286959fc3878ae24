/*
 * Holds one record: a UInt16 program ID, a UInt16 data size and the data bytes. This matches the
 * 4-byte record header given by RecordHeaderSize. One constructor wraps caller-supplied data. The
 * other parses a record at an offset in a larger buffer.
 */
using System;

namespace Valnenix.CLM.CLS.Hasp
{
    class HaspRecord
    {
        private UInt16 programID;
        private UInt16 size;
        private byte[] data;

        public HaspRecord(UInt16 programID, Byte[] data)
        {
            // The check keeps the later UInt16 cast of the length from truncating, for example
            // 65536 becoming 0.
            if (data.Length > 65535)
            {
                throw new ArgumentOutOfRangeException("data", "incorrect array size");
            }

            this.programID = programID;
            // Keeps the caller's array reference, and Data returns that same reference.
            this.data = data;

            this.size = (UInt16)data.Length;
        }

        public HaspRecord(Byte[] bytes, int startIndex)
        {
            this.programID = BitConverter.ToUInt16(bytes, startIndex);
            this.size = BitConverter.ToUInt16(bytes, 2 + startIndex);

            // Compares against the whole array's length minus 4, not the bytes after startIndex.
            // Example: a 10-byte array allows a size of up to 5. A larger size throws
            // ArgumentOutOfRangeException.
            if (this.size < bytes.Length - 4)
            {
                this.data = new Byte[this.size];
                Array.Copy(bytes, 4 + startIndex, this.data, 0, this.size);
            }
            else
            {
                throw new ArgumentOutOfRangeException("bytes", "incorrect array size");
            }
        }

        public UInt16 ProgramID
        {
            get { return this.programID; }
        }

        public UInt16 Size
        {
            get { return this.size; }
        }

        public byte[] Data
        {
            get { return this.data; }
        }

        public static UInt16 RecordHeaderSize = 4;
    }
}
