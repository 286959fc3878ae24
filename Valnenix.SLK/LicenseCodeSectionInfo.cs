namespace Valnenix.SLK
{
    /// <summary>
    /// Where one section lies in a decrypted licence code: byte offset and length. A section whose
    /// bits are all set is not defined; CodeNotDefinedValue is that value as ReadData gives it.
    /// </summary>
    public class LicenseCodeSectionInfo
    {
        internal LicenseCodeSectionInfo(string title, int offset, int length)
        {
            Title = title;
            Offset = offset;
            Length = length;
        }

        internal string Title { get; private set; }

        internal int Offset { get; private set; }

        /// <summary>
        /// 1, 2, 4 or 8 bytes read as a little-endian number (byte, ushort, uint, long); other
        /// lengths are read as a byte[].
        /// </summary>
        internal int Length { get; private set; }

        public string CodeNotDefinedValue
        {
            get
            {
                switch (Length)
                {
                    case 1: return byte.MaxValue.ToString();
                    case 2: return ushort.MaxValue.ToString();
                    case 4: return uint.MaxValue.ToString();
                    case 8: return (-1L).ToString();
                    default: return null;
                }
            }
        }
    }
}
