/*
 * Reads licence data from a HASP key and, for the CLS enforcement type, writes a quota block back
 * to it. The constructor logs in through LoginToHasp, which reads the key's main file with
 * ReadKOHaspMemory, finds the record whose program ID fits the enforcement type and parses it into
 * haspData. GetSln, GetInstallDate and the CLS quota getters serve that cached data, while
 * GetCurrentTimeUTC, GetId and UpdateClsQuotaData use the open hasp session. After Dispose, each
 * getter and UpdateClsQuotaData throws ObjectDisposedException.
 */
using System;
using System.Diagnostics;
using System.Collections.ObjectModel;
using System.Xml;
using Valnenix.CLM.CLS.Interfaces;
using LannoNex.Diagnostics;

namespace Valnenix.CLM.CLS.Hasp
{
    public class HaspWrapper : IHaspProvider, IDisposable
    {
        /// <summary>
        /// Status codes handed back through the constructor's errorCode; only ERR_HASP_INVALID and
        /// ERR_HASP_MISSING are assigned inside this class.
        /// </summary>
        public const int ERR_NONE = 0;
        public const int ERR_NO_LICENSEFILE = -15;
        public const int ERR_HASP_MISSING = -3;
        public const int ERR_HASP_INVALID = -2147442682;
        public const int ERR_HASP_CLOCKBAD = -2147442679;
        public const int ERR_HASP_CLOCKFAIL = -2147442679;

        /// <summary>
        /// The constructor rejects None, because it needs PowerControls or PowerControlsCls to
        /// choose a program ID and a record size.
        /// </summary>
        public enum EnforcementType
        {
            None = 0,
            PowerControls,
            PowerControlsCls,
        }

        private EnforcementType enforcementType;
        private Aladdin.HASP.Hasp hasp;
        /// <summary>
        /// Converted with Encoding.Default and passed to Login.
        /// </summary>
        private const string vendorCode = "VENDOR_CODE_PLACEHOLDER";
        private const ushort PC_PROG_ID = 2;
        private const int PC_HASP_SIZE = 138; // total hasp record size in bytes
        private const int PC_CLS_PROG_ID = 7;
        private const ushort PC_PROG_ID_NETAPP = 5;
        private const int PC_NETAPP_HASP_SIZE = 2; // total hasp record size in bytes
        private const int PC_CLS_HASP_SIZE = 2242; // total hasp record size in bytes
        /// <summary>
        /// Set once by the constructor: PowerControls gives program ID 2 with a 138-byte record,
        /// and PowerControlsCls gives 7 with 2242. GetProgramId searches for programId, and
        /// GetHaspData accepts only record data of exactly recordSize bytes.
        /// </summary>
        private readonly ushort programId;
        private readonly int recordSize;
        /// <summary>
        /// Record data parsed at login. The read-only getters serve from it without touching the
        /// key, and UpdateClsQuotaData does not change it.
        /// </summary>
        private HaspData haspData;

        // Track whether Dispose has been called.
        private bool disposed;

        /// <summary>
        /// Callers must test isOkay. errorCode becomes ERR_HASP_MISSING when Login fails and
        /// otherwise keeps ERR_HASP_INVALID, also after a successful login.
        /// </summary>
        public HaspWrapper(EnforcementType enforcementType, out bool isOkay, out int errorCode)
        {
            const string methodName = "HaspWrapper::HaspWrapper";
            Logger.MethodStart(methodName, enforcementType);
            isOkay = false;
            errorCode = ERR_HASP_INVALID;

            var hasBeenLoggedIn = false;
            this.enforcementType = enforcementType;
            try
            {
                switch (enforcementType)
                {
                    case EnforcementType.PowerControls:
                        programId = PC_PROG_ID; recordSize = PC_HASP_SIZE;
                        break;
                    case EnforcementType.PowerControlsCls:
                        programId = PC_CLS_PROG_ID; recordSize = PC_CLS_HASP_SIZE;
                        break;
                    // None or any undefined value ends here with isOkay false; hasp is still null,
                    // so the finally block only logs.
                    default:
                        Logger.Write("Invalid enforcement type.", TraceLevel.Error);
                        return;
                }

                var status = LoginToHasp(out errorCode);
                if (Aladdin.HASP.HaspStatus.StatusOk != status)
                {
                    Logger.Write("failed to log in to Hasp", TraceLevel.Error);
                    Logger.MethodEnd(methodName, isOkay);
                    return;
                }
                hasBeenLoggedIn = true;

                isOkay = true;
            }
            finally
            {
                // On failure, disposes the session LoginToHasp created and sets hasp to null.
                // LoginToHasp already catches HaspException, but other exceptions, such as the
                // InvalidOperationException from ReadKOHaspMemory, leave the constructor after
                // this cleanup.
                if (!isOkay && null != hasp)
                {
                    if (hasBeenLoggedIn)
                    {
                        hasp.Logout();
                    }
                    hasp.Dispose();
                    hasp = null;
                }

                Logger.MethodEnd(methodName, isOkay);
            }
        }

        /// <summary>
        /// The finalizer path: Dispose(false) only marks the object disposed and leaves the hasp
        /// session untouched.
        /// </summary>
        ~HaspWrapper()
        {
            Dispose(false);
        }

        /// <summary>
        /// Reads the key's real-time clock on each call instead of using the cached data. When hasp
        /// is null the out value stays at local DateTime.Now, which is not UTC.
        /// </summary>
        public bool GetCurrentTimeUTC(out DateTime haspCurrentTime)
        {
            const string methodName = "HaspWrapper::CurrentTimeUTC";
            Logger.MethodStart(methodName);
            ThrowIfDisposed();

            var isOkay = false;
            haspCurrentTime = DateTime.Now;

            try
            {
                if (null == hasp)
                {
                    Logger.Write("null hasp");
                    return isOkay;
                }

                isOkay = Aladdin.HASP.HaspStatus.StatusOk == hasp.GetRtc(ref haspCurrentTime);
                if (!isOkay)
                {
                    Logger.Write("failed GetRtc");
                }
                return isOkay;
            }
            finally
            {
                Logger.MethodEnd(methodName, isOkay);
            }
        }

        /// <summary>
        /// Returns the Sln parsed at login; the out value is an empty string when no data was
        /// parsed.
        /// </summary>
        public bool GetSln(out string haspLicensedTo)
        {
            const string methodName = "HaspWrapper::GetSln";
            Logger.MethodStart(methodName);
            ThrowIfDisposed();

            var isOkay = false;
            haspLicensedTo = "";

            try
            {
                if (null == haspData)
                {
                    Logger.Write("null hasp");
                    return isOkay;
                }

                haspLicensedTo = haspData.Sln;
                isOkay = true;

                return isOkay;
            }
            finally
            {
                Logger.MethodEnd(methodName, isOkay);
            }
        }

        /// <summary>
        /// Asks the key for its KeyInfo session XML and takes the first haspid element found
        /// anywhere in it. For example, haspid text 123456 yields 123456, while non-numeric text
        /// returns false with haspId 0.
        /// </summary>
        public bool GetId(out uint haspId)
        {
            const string methodName = "HaspWrapper::GetId";
            Logger.MethodStart(methodName);
            ThrowIfDisposed();

            var isOkay = false;
            haspId = 0;

            try
            {

                string value = null;
                var status = hasp.GetSessionInfo(Aladdin.HASP.Hasp.KeyInfo, ref value);
                if (Aladdin.HASP.HaspStatus.StatusOk != status)
                {
                    Logger.Write("failed GetSessionInfo");
                    return isOkay;
                }

                var xmlDoc = new XmlDocument();
                // A null resolver stops LoadXml from fetching external resources referenced by the
                // returned XML.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(value);

                var keyIdNode = xmlDoc.SelectSingleNode(".//haspid");
                if (null == keyIdNode)
                {
                    Logger.Write("failed SelectSingleNode");
                    return isOkay;
                }

                if (!uint.TryParse(keyIdNode.InnerText, out haspId))
                {
                    Logger.Write("failed parsing node text");
                    return isOkay;
                }

                isOkay = true;

                return isOkay;
            }
            finally
            {
                Logger.MethodEnd(methodName, isOkay);
            }
        }

        /// <summary>
        /// Returns the cached install date. The out value falls back to local DateTime.Now when no
        /// data was parsed, so callers have to check the return value.
        /// </summary>
        public bool GetInstallDate(out DateTime haspInstallTime)
        {
            const string methodName = "HaspWrapper::GetInstallDate";
            Logger.MethodStart(methodName);
            ThrowIfDisposed();

            var isOkay = false;
            haspInstallTime = DateTime.Now;

            try
            {
                if (null == haspData)
                {
                    Logger.Write("null hasp");
                    return isOkay;
                }

                haspInstallTime = haspData.InstallDate;
                isOkay = true;

                return isOkay;
            }
            finally
            {
                Logger.MethodEnd(methodName, isOkay);
            }
        }

        /// <summary>
        /// Valid only for PowerControlsCls; other types throw InvalidOperationException before the
        /// try block. The value is the capacity that UpdateClsQuotaData checks new data against.
        /// </summary>
        public bool GetClsQuotaTotalByteCount(out int byteCount)
        {
            const string methodName = "HaspWrapper::GetClsQuotaTotalByteCount";
            Logger.MethodStart(methodName);
            ThrowIfDisposed();

            if (EnforcementType.PowerControlsCls != enforcementType)
            {
                throw new InvalidOperationException("GetClsQuotaTotalByteCount invalid for non-cls hasp.");
            }

            var isOkay = false;
            byteCount = 0;

            try
            {
                if (null == haspData)
                {
                    Logger.Write("null hasp");
                    return isOkay;
                }

                byteCount = haspData.ClsQuotaTotalByteCount;
                isOkay = true;

                return isOkay;
            }
            finally
            {
                Logger.MethodEnd(methodName, isOkay);
            }
        }

        /// <summary>
        /// Returns the quota bytes captured at login. A later UpdateClsQuotaData writes to the key
        /// but leaves this cached copy as it was.
        /// </summary>
        public bool GetClsQuotaData(out ReadOnlyCollection<byte> data)
        {
            const string methodName = "HaspWrapper::GetClsQuotaData";
            Logger.MethodStart(methodName);
            ThrowIfDisposed();

            if (EnforcementType.PowerControlsCls != enforcementType)
            {
                throw new InvalidOperationException("GetClsQuotaData invalid for non-cls hasp.");
            }

            var isOkay = false;
            data = null;

            try
            {
                if (null == haspData)
                {
                    Logger.Write("null hasp");
                    return isOkay;
                }

                data = haspData.ClsQuotaData;
                isOkay = true;

                return isOkay;
            }
            finally
            {
                Logger.MethodEnd(methodName, isOkay);
            }
        }

        /// <summary>
        /// Writes data into the CLS record on the key as a 2-byte length followed by the bytes,
        /// placed 0x8c bytes into the record's data area. A missing haspData or oversized input
        /// throws, unlike the getters. It returns false only when no record has the CLS program ID.
        /// </summary>
        public bool UpdateClsQuotaData(ReadOnlyCollection<byte> data)
        {
            const string methodName = "HaspWrapper::UpdateClsQuotaData";
            Logger.MethodStart(methodName, data);
            ThrowIfDisposed();

            if (EnforcementType.PowerControlsCls != enforcementType)
            {
                throw new InvalidOperationException("UpdateClsQuotaData invalid for non-cls hasp.");
            }

            var isOkay = false;

            if (null == haspData)
            {
                throw new HaspException(Aladdin.HASP.HaspStatus.OperationFailed);
            }

            // First limit: the caller's bytes, without the length prefix, may not exceed the quota
            // capacity parsed at login.
            if (data.Count > haspData.ClsQuotaTotalByteCount)
            {
                // bad parameter
                throw new ArgumentOutOfRangeException();
            }

            // We need to add the short that specifies the size of the ClsSection data to the front of the data
            // we have to write to the Hasp key.
            var dataToEncryptList = new System.Collections.Generic.List<byte>();
            dataToEncryptList.AddRange(data);
            // Example: 300 bytes gives dataSize 0x012C, which BitConverter turns into 2C 01 on a
            // little-endian machine, so 302 bytes are written.
            short dataSize = (short)data.Count;
            // insert it at the front of the data -- we are writing to little endian so the LSBs come 1st
            dataToEncryptList.InsertRange(0, BitConverter.GetBytes(dataSize));

            // 0x8c is 140; the block starts 140 bytes past the record header.
            const int writeHexOffset = 0x8c;
            // Re-reads key memory on each call, so record positions come from the key's current
            // content rather than from login time.
            var memory = ReadKOHaspMemory(hasp);

            var headerHasp = new HaspHeader(memory);
            // A RecordCount of ushort.MaxValue marks an absent feature, as in GetProgramId.
            if (ushort.MaxValue == headerHasp.RecordCount)
            {
                throw new HaspException(Aladdin.HASP.HaspStatus.OperationFailed);
            }

            // memory[0] holds file byte 48 and the 12-byte header fills memory[0..11], so the
            // first record starts at position 12. Each step skips one record header plus that
            // record's Size bytes.
            int position = 12;
            for (ushort x = 0; x < headerHasp.RecordCount; x++)
            {
                var haspRecord = new HaspRecord(memory, position);

                if (haspRecord.ProgramID == programId)
                {
                    // Second limit: prefix plus data plus the 140-byte offset must fit in the
                    // record's Size. For example, 100 data bytes need 102 + 140 = 242 bytes.
                    if (dataToEncryptList.Count + writeHexOffset > haspRecord.Size)
                    {
                        // too many bytes, cant write it all
                        throw new ArgumentOutOfRangeException();
                    }
                    // Converts the memory index back to a file offset by adding the 48 bytes
                    // ReadKOHaspMemory skipped. For the first record, at position 12, that gives
                    // 48 + 12 + RecordHeaderSize + 140 = 200 + RecordHeaderSize.
                    isOkay = WriteMemoryToKOHaspMemory(48 + position + HaspRecord.RecordHeaderSize + writeHexOffset,
                                                       dataToEncryptList.ToArray(), 0, dataToEncryptList.Count);
                    break;
                }
                position += HaspRecord.RecordHeaderSize + haspRecord.Size;
            }

            Logger.MethodEnd(methodName, isOkay);
            return isOkay;
        }

        /// <summary>
        /// Writes length bytes of buffer into the key's main file at startOffset. It either returns
        /// true or throws: OutOfMemoryException when the file is shorter than startOffset plus
        /// length, HaspException for a failed status.
        /// </summary>
        private bool WriteMemoryToKOHaspMemory(int startOffset, byte[] buffer, int bufferOffset, int length)
        {
            const string methodName = "HaspWrapper::WriteMemoryToKOHaspMemory";
            Logger.MethodStart(methodName, startOffset, buffer, bufferOffset, length);

            var isOkay = false;

            using (var file = hasp.GetFile(Aladdin.HASP.HaspFileId.Main))
            {
                int nSize = 0;

                var status = file.FileSize(ref nSize);
                if (Aladdin.HASP.HaspStatus.StatusOk != status)
                {
                    throw new HaspException(status);
                }

                if (nSize < (startOffset + length))
                {
                    throw new OutOfMemoryException();
                }

                file.FilePos = startOffset;

                status = file.Write(buffer, bufferOffset, length);
                if (Aladdin.HASP.HaspStatus.StatusOk != status)
                {
                    throw new HaspException(status);
                }

                isOkay = true;
            }
            Logger.MethodEnd(methodName, isOkay);
            return isOkay;
        }

        /// <summary>
        /// Called first by each public getter and by UpdateClsQuotaData; the private helpers do not
        /// call it.
        /// </summary>
        private void ThrowIfDisposed()
        {
            if (disposed)
            {
                Logger.Write("attempted to use disposed HaspWrapper object");
                throw new ObjectDisposedException("HaspWrapper");
            }
        }

        /// <summary>
        /// Creates the Hasp object before Login, so the constructor's cleanup can dispose it even
        /// when Login fails. After a good Login it finds and parses the record for programId. A
        /// missing record or unusable data sets the status to HaspNotFound, and a HaspException
        /// from the reads gives OperationFailed; both leave errorCode at ERR_HASP_INVALID.
        /// </summary>
        private Aladdin.HASP.HaspStatus LoginToHasp(out int errorCode)
        {
            const string methodName = "HaspWrapper::LoginToHasp";
            Logger.MethodStart(methodName);

            errorCode = ERR_HASP_INVALID;
            var status = Aladdin.HASP.HaspStatus.OperationFailed;

            try
            {
                var feature = GetHaspFeature();

                hasp = new Aladdin.HASP.Hasp(feature);
                status = hasp.Login(System.Text.Encoding.Default.GetBytes(vendorCode));
                if (status != Aladdin.HASP.HaspStatus.StatusOk)
                {
                    Logger.Write("failed Login");
                    errorCode = ERR_HASP_MISSING;
                    return status;
                }

                var haspRecord = GetProgramId(ReadKOHaspMemory(hasp), programId);
                if (null != haspRecord)
                {
                    haspData = GetHaspData(haspRecord);
                    if (null == haspData || !haspData.IsValid())
                    {
                        Logger.Write("failed GetHaspData");
                        status = Aladdin.HASP.HaspStatus.HaspNotFound;
                    }
                }
                else
                {
                    Logger.Write("failed GetProgramId");
                    status = Aladdin.HASP.HaspStatus.HaspNotFound;
                }
                return status;
            }
            catch (HaspException ex)
            {
                Logger.Write("Failed to login to HASP. Reason: " + ex.Message, TraceLevel.Error);
                status = Aladdin.HASP.HaspStatus.OperationFailed;
                return status;
            }
            finally
            {
                Logger.MethodEnd(methodName, status);
            }
        }

        private static Aladdin.HASP.HaspFeature GetHaspFeature()
        {
            const string methodName = "HaspWrapper::GetHaspFeature";
            Logger.MethodStart(methodName);

            // Uses the default feature with the NotRemote option, so only a key attached to this
            // machine is accepted.
            var feature = Aladdin.HASP.HaspFeature.ProgNumDefault; // feature ID 0, the default feature
            feature.SetOptions(Aladdin.HASP.FeatureOptions.NotRemote, Aladdin.HASP.FeatureOptions.Default);

            Logger.MethodEnd(methodName);
            return feature;
        }

        /// <summary>
        /// Returns the first record whose ProgramID equals programId, or null when none does.
        /// Records vary in length, so each position depends on the Size of every record before it;
        /// one wrong Size shifts every later read.
        /// </summary>
        private static HaspRecord GetProgramId(byte[] bytes, ushort programId)
        {
            const string methodName = "HaspWrapper::GetProgramId";
            Logger.MethodStart(methodName, bytes, programId);

            HaspRecord haspRecord = null;
            var headerHasp = new HaspHeader(bytes);

            if (ushort.MaxValue == headerHasp.RecordCount)
            {
                // the feature requested was not found in the key
                Logger.Write("threw HaspException feature not found");
                throw new HaspException(Aladdin.HASP.HaspStatus.FeatureNotFound);
            }

            int position = 12;
            for (ushort x = 0; x < headerHasp.RecordCount; x++)
            {
                var hasp = new HaspRecord(bytes, position);
                if (hasp.ProgramID == programId)
                {
                    haspRecord = hasp;
                    break;
                }
                position += HaspRecord.RecordHeaderSize + hasp.Size;
            }

            Logger.MethodEnd(methodName, haspRecord);
            return haspRecord;
        }

        /// <summary>
        /// Accepts record data only when it is exactly recordSize bytes, for example 2242 for
        /// PowerControlsCls. Any other length, or null data, yields null, which LoginToHasp reports
        /// as HaspNotFound.
        /// </summary>
        private HaspData GetHaspData(HaspRecord haspRecord)
        {
            const string methodName = "HaspWrapper::GetHaspData";
            Logger.MethodStart(methodName);

            HaspData licenseData = null;
            var dataBuffer = haspRecord.Data;
            if ((null != dataBuffer) && (dataBuffer.Length == recordSize))
            {
                licenseData = new HaspData(enforcementType, dataBuffer, 0);
            }
            else
            {
                Logger.Write("hasp data invalid");
            }

            Logger.MethodEnd(methodName, licenseData);
            return licenseData;
        }

        /// <summary>
        /// Builds an image of the main file from byte 48 onward. The 12-byte header read at file
        /// position 48 goes to memory[0..11], then TotalSize bytes read from position 60 go to
        /// memory[12..]; any bytes after that stay zero.
        /// </summary>
        private static byte[] ReadKOHaspMemory(Aladdin.HASP.Hasp hasp)
        {
            const string methodName = "HaspWrapper::ReadKOHaspMemory";
            Logger.MethodStart(methodName);

            byte[] memory = null;
            using (var file = hasp.GetFile(Aladdin.HASP.HaspFileId.Main))
            {
                int fileSize = 0;
                var status = file.FileSize(ref fileSize);
                if (Aladdin.HASP.HaspStatus.StatusOk != status)
                {
                    Logger.Write("threw, bad status returned from FileSize");
                    throw new HaspException(status);
                }

                if (fileSize < 12)
                {
                    Logger.Write("threw, bad header size");
                    throw new InvalidOperationException();
                }

                // need to get to write hex
                file.FilePos = 48;

                memory = new byte[fileSize - 48];
                status = file.Read(memory, 0, 12);
                if (Aladdin.HASP.HaspStatus.StatusOk != status)
                {
                    Logger.Write("threw, bad status returned from Read");
                    throw new HaspException(status);
                }

                var haspHeader = new HaspHeader(memory);

                // Keeps the read inside the array: memory holds fileSize - 48 bytes, and 12 +
                // TotalSize must stay below that. For example, a 4096-byte file gives a 4048-byte
                // array, so TotalSize must be under 4036.
                if (haspHeader.TotalSize < fileSize - 60)
                {
                    file.FilePos = 60;
                    status = file.Read(memory, 12, (int)haspHeader.TotalSize);
                    if (Aladdin.HASP.HaspStatus.StatusOk != status)
                    {
                        Logger.Write("threw, bad status returned from Read");
                        throw new HaspException(status);
                    }
                }
                else
                {
                    Logger.Write("threw, bad TotalSize");
                    throw new HaspException(Aladdin.HASP.HaspStatus.FeatureNotFound);
                }
            }

            Logger.MethodEnd(methodName, memory);
            return memory;
        }

        /// <summary>
        /// Runs its body once because of the disposed flag. Only the disposing path logs out and
        /// disposes hasp; the finalizer path just sets the flag.
        /// </summary>
        private void Dispose(bool disposing)
        {
            const string methodName = "HaspWrapper::Dispose(bool)";
            Logger.MethodStart(methodName);

            if (!disposed)
            {
                if (disposing)
                {
                    if (null != hasp)
                    {
                        hasp.Logout();
                        hasp.Dispose();
                        hasp = null;
                    }
                }

                // Note disposing has been done.
                disposed = true;
            }

            Logger.MethodEnd(methodName);
        }

        /// <summary>
        /// Releases the session, then SuppressFinalize skips the finalizer, which would only set
        /// the flag again.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
