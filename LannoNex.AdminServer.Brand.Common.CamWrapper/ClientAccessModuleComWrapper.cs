/*
 * Exposes a gateway's connect, service-listing, service-opening and command calls to COM clients
 * through IKOAS_CamCom. Each instance builds its own Gateway in the constructor and forwards every
 * interface call to it, returning the gateway's result and out values unchanged. No state is kept
 * beyond that one gateway, which Dispose releases.
 */
using LannoNex.AdminServer.Common.ServerInterface;
using LannoNex.AdminServer.Common.Gateway;
using System;
using System.Runtime.InteropServices;

namespace LannoNex.AdminServer.Brand.Common.CamWrapper
{
    /// <summary>
    /// ClassInterfaceType.None keeps COM from generating a class interface, so clients reach this
    /// object only through IKOAS_CamCom; the fixed Guid keeps the class identifier the same across
    /// builds.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("5ABFB57D-095E-4adf-82A0-D4A636AFD5D1")]
    public class ClientAccessModuleComWrapper : IKOAS_CamCom
    {
        /// <summary>
        /// Created once per wrapper and used by every member, so all calls on one wrapper share one
        /// connection state.
        /// </summary>
        private Gateway myGateway;

        public ClientAccessModuleComWrapper()
        {
            myGateway = new Gateway();
        }

        #region IKOAS_CamCom Members

        public bool Connect(string applicationName, 
                            string version, 
                            string progressDialogAssemblyName, 
                            IntPtr parentControl,
                            bool manage, 
                            bool consoleMode,
                            string optionalServerInfo, 
                            ref bool automatic)
        {
            // The gateway may change the caller's automatic flag, since it is passed by ref
            // straight through.
            return myGateway.Connect(applicationName,
                                        version, 
                                        progressDialogAssemblyName,
                                        parentControl, 
                                        manage, 
                                        consoleMode,
                                        optionalServerInfo,
                                        ref  automatic);
        }

        public bool GetArrayOfServiceInformationStrings(out string[] serviceInformationStringArray)
        {
            serviceInformationStringArray = null;
            return myGateway.GetArrayOfServiceInformationStrings(out serviceInformationStringArray);
        }

        public bool OpenServicesByStringArrays(string[] serviceInformationStringArray, out string[] serviceSessionInformationStringArray)
        {
            serviceSessionInformationStringArray = null;
            return myGateway.OpenServicesByStringArrays(serviceInformationStringArray, out serviceSessionInformationStringArray);
        }

        /// <summary>
        /// Parameters and results are untyped objects, so their shape depends on the command ID and
        /// is decided by the gateway.
        /// </summary>
        public bool DoServiceCommand(uint sessionNumber, 
                                     uint serviceCommandID, 
                                     System.Object commandParameters, 
                                     out System.Object commandResults)
        {
            commandResults = null;
            return myGateway.DoServiceCommand(sessionNumber, serviceCommandID, commandParameters, out commandResults);
        }

        /// <summary>
        /// Disposes the gateway created in the constructor; the field still points to it
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            myGateway.Dispose();
        }

        /// <summary>
        /// Returns whatever the gateway's Address property holds at call time.
        /// </summary>
        public string GetServerAddress()
        {
            return myGateway.Address;
        }

        public ushort GetServerPort()
        {
            return myGateway.Port;
        }

        #endregion
    }
}
