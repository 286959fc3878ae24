/*
 * Defines the COM contract for connecting to a server, listing and opening services, running
 * commands per session, and reading the server address and port.
 */
using System;
using System.Runtime.InteropServices;

namespace LannoNex.AdminServer.Common.ServerInterface
{
    /// <summary>
    /// An IUnknown-based interface is bound through its vtable, so member order fixes slot order
    /// and reordering breaks built COM clients.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IKOAS_CamCom
    {
        bool Connect(string applicationName, 
                    string versionName, 
                    string progressAssemblyName, 
                    IntPtr parentControl,
                    bool manage, 
                    bool consoleMode, 
                    string optionalServerInfo, 
                    ref bool automatic);
    
        bool GetArrayOfServiceInformationStrings(out string[] serviceInformationsStrings);

        bool OpenServicesByStringArrays(string[] serviceInformationStringArray, out string[] serviceSessionInformationStringArray);

        /// <summary>
        /// By default COM interop marshals object parameters as VARIANTs.
        /// </summary>
        bool DoServiceCommand(uint sessionNumber,
                              uint serviceCommandID,
                              System.Object commandParameters,
                              out System.Object commandResults);
        
        void Dispose();

        string GetServerAddress();
        ushort GetServerPort();
    }
}
