/*
 * The contract HaspWrapper implements: the getters report success as a bool and pass their value
 * through an out parameter, and UpdateClsQuotaData returns a bool. It is disposable so the key
 * session can be released.
 */
using System;

using System.Collections.ObjectModel;

namespace Valnenix.CLM.CLS.Interfaces
{
    public interface IHaspProvider : IDisposable
    {
        bool GetCurrentTimeUTC(out DateTime haspCurrentTime);
        bool GetSln(out string haspLicensedTo);
        bool GetId(out uint haspId);
        bool GetInstallDate(out DateTime haspInstallTime);
        bool GetClsQuotaTotalByteCount(out int byteCount);
        bool GetClsQuotaData(out ReadOnlyCollection<byte> data);
        bool UpdateClsQuotaData(ReadOnlyCollection<byte> data);
    }
}
