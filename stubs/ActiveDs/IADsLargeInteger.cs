// Stand-in for the ADSI COM interop assembly (the ActiveDs type library), which no package registry serves:
// only the IADsLargeInteger interface that LannoNex.General.ActiveDirectory casts a large-integer attribute
// value to, with the two parts it reads. On Windows the cast reaches the ADSI object through IDispatch; Mono
// hands such attributes back as other types, so the cast fails there.
using System.Runtime.InteropServices;

namespace ActiveDs
{
    [ComImport]
    [Guid("9068270B-0939-11D1-8BE1-00C04FD8D503")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IADsLargeInteger
    {
        [DispId(2)]
        int HighPart { get; }

        [DispId(3)]
        int LowPart { get; }
    }
}
