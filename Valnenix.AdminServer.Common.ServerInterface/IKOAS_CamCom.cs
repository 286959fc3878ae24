/*
 * Declares the COM contract for connecting to the server, listing and opening services, sending
 * commands by session number and reading the server address and port.
 */
using System;
using System.Runtime.InteropServices;

namespace Valnenix.AdminServer.Common.ServerInterface
{
    /// <summary>
    /// IUnknown-based, so clients bind through the vtable with no IDispatch late binding.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IKOAS_CamCom
    {
        bool Connect(string applicationName, string versionName, string progressAssemblyName, IntPtr parentControl, bool manage, bool consoleMode, string optionalServerInfo, ref bool automatic);
        bool GetArrayOfServiceInformationStrings(out string[] serviceInformationsStrings);
        bool OpenServicesByStringArrays(string[] serviceInformationStringArray, out string[] serviceSessionInformationStringArray);
        bool DoServiceCommand(UInt32 sessionNumber, UInt32 serviceCommandID, object commandParameters, out object commandResults);
        void Dispose();

        String GetServerAddress();

        UInt16 GetServerPort();
    }
}
