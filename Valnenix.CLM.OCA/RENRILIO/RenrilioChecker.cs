/*
 * Declares the native callback signature (cdecl, no arguments, bool result) and the codes for an
 * external OEM DLL check, where 0 means success and every failure is negative.
 */
using System.Runtime.InteropServices;
using LannoNex.Diagnostics;
using Valnenix.CLM.CLS.Interfaces;

namespace Valnenix.CLM.OCA.RENRILIO
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    delegate bool ExternalCheck();

    public enum CheckDllErrorCode
    {
        NoError = 0,
        ValidRegistryInformationNotFound = -1,
        OemDllNotFound = -2,
        OemCheckFailed = -3,
        UnknownError = -4,
        OemDllCannotBeLoaded = -5,
    }
}
