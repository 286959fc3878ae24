/*
 * Exposes the gateway's connect, service listing, service opening and command calls to COM clients
 * through the IKOAS_CamCom interface. Each method forwards to one Gateway created in the
 * constructor and returns its Boolean result unchanged. For the out parameters, the wrapper sets
 * each to null and passes it by ref to the gateway, which fills it in.
 */
using System;
using System.Runtime.InteropServices;
using Valnenix.AdminServer.Common.Gateway;
using Valnenix.AdminServer.Common.ServerInterface;

namespace Valnenix.AdminServer.Brand.Common.CamWrapper
{
    /// <summary>
    /// The fixed GUID keeps the COM class identity stable across builds, and with no class
    /// interface, COM clients reach this object only through IKOAS_CamCom.
    /// </summary>
    [Guid("C09A8298-B64E-43a0-84A2-D214DAFBAF2E")]
    [ClassInterface(ClassInterfaceType.None)]
    public class ClientAccessModuleComWrapper : IKOAS_CamCom
    {
        /// <summary>
        /// Shared by every call on this wrapper, so connection state held by the gateway persists
        /// between calls.
        /// </summary>
        private Gateway myGateway;

        public ClientAccessModuleComWrapper()
        {
            myGateway = new Gateway();
        }

        public Boolean Connect(String applicationName, String version, String progressDialogAssemblyName, IntPtr parentControl, Boolean manage, Boolean consoleMode, String optionalServerInfo, ref Boolean automatic)
        {
            return myGateway.Connect(applicationName, version, progressDialogAssemblyName, parentControl, manage, consoleMode, optionalServerInfo, ref automatic);
        }

        public Boolean GetArrayOfServiceInformationStrings(out String[] serviceInformationStringArray)
        {
            // C# requires a ref argument to be definitely assigned, so the out value starts as
            // null and the gateway's result replaces it.
            serviceInformationStringArray = null;
            return myGateway.GetArrayOfServiceInformationStrings(ref serviceInformationStringArray);
        }

        public Boolean OpenServicesByStringArrays(String[] serviceInformationStringArray, out String[] serviceSessionInformationStringArray)
        {
            serviceSessionInformationStringArray = null;
            return myGateway.OpenServicesByStringArrays(serviceInformationStringArray, ref serviceSessionInformationStringArray);
        }

        public Boolean DoServiceCommand(UInt32 sessionNumber, UInt32 serviceCommandID,Object commandParameters, out Object commandResults)
        {
            commandResults = null;
            return myGateway.DoServiceCommand(sessionNumber, serviceCommandID, commandParameters, ref commandResults);
        }

        /// <summary>
        /// Called explicitly by clients, since the wrapper does not implement IDisposable.
        /// </summary>
        public void Dispose()
        {
            myGateway.Dispose();
        }

        public String GetServerAddress()
        {
            return myGateway.Address;
        }

        public UInt16 GetServerPort()
        {
            return myGateway.Port;
        }
    }
}
