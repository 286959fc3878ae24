/*
 * Wraps one client access module, created in the constructor, and exposes its connect, service
 * listing, service opening and command calls through strings and plain types instead of the
 * module's own service objects. Each public method forwards to a private counterpart that does any
 * conversion. Services leave as the text of their ToString and come back as strings parsed with
 * PCASFromString, so the strings returned by the listing call are the format the opening call
 * parses. Dispose disposes the wrapped module.
 */
using System;

using System.Collections.Generic;

namespace LannoNex.AdminServer.Common.Gateway
{
    public class Gateway
    {
        public Gateway()
        {

            myClientAccessModule = new LannoNex.AdminServer.Common.Cam.ClientAccessModule();
        }
        public bool Connect(string applicationName, string version, string progressDialogAssemblyName, IntPtr parentControl, bool manage, bool consoleMode, string optionalServerInfo, ref bool automatic)
        {
            return privateConnect(applicationName, version, progressDialogAssemblyName, parentControl, manage, consoleMode, optionalServerInfo, ref automatic);
        }
        public bool GetArrayOfServiceInformationStrings(out string[] serviceInformationStringArray)
        {
            return privateGetArrayOfServiceInformationStrings(out serviceInformationStringArray);
        }
        public bool OpenServicesByStringArrays(string[] serviceInformationStringArray, out string[] serviceSessionInformationStringArray)
        {
            return privateOpenServicesByStringArrays(serviceInformationStringArray, out serviceSessionInformationStringArray);
        }
        public bool DoServiceCommand(uint sessionNumber, uint serviceCommandID, object commandParameters, out object commandResults)
        {
            return privateDoServiceCommand(sessionNumber, serviceCommandID, commandParameters, out commandResults);
        }

        public void Dispose()
        {
            myClientAccessModule.Dispose();
        }

        /// <summary>
        /// Builds the application info from name and version and adds an optional server location
        /// parsed from text before handing everything to the module.
        /// </summary>
        private bool privateConnect(string applicationName, string version, string progressDialogAssemblyName, IntPtr parentControl, bool manage, bool consoleMode, string optionalServerInfo, ref bool automatic)
        {
            LannoNex.PCAS.ServerInterface.ServerInfo serverInfo = null;
            // An empty string leaves serverInfo null, and that null is passed on to the module's
            // Connect; any other value goes to the ServerInfo constructor.
            if (optionalServerInfo != string.Empty)
            {
                try
                {
                    serverInfo = new LannoNex.PCAS.ServerInterface.ServerInfo(optionalServerInfo, LannoNex.PCAS.ServerInterface.ServerInfo.ServerLocationSource.Unknown);
                }
                catch (Exception)
                {
                    // If the ServerInfo constructor throws on the given text, the method reports
                    // failure without attempting a connection, and automatic is left as the caller
                    // passed it.
                    return false;
                }
            }
            // The fourth argument to the module is always false here, so callers of this class
            // cannot set it.
            return myClientAccessModule.Connect(new LannoNex.General.ApplicationInfo(applicationName, version), progressDialogAssemblyName, parentControl, false, manage, consoleMode, serverInfo, ref automatic);
        }

        private bool privateGetArrayOfServiceInformationStrings(out string[] serviceInformationStringArray)
        {
            List<LannoNex.PCAS.ServerInterface.ServiceInformation> serviceInformationList = new List<LannoNex.PCAS.ServerInterface.ServiceInformation>();
            // The list allocated above is replaced by the module's out value, and the strings are
            // built from whatever list comes back, even when bOk is false.
            bool bOk = myClientAccessModule.GetServiceList(out serviceInformationList);
            List<string> serviceInformationStringList = new List<string>();
            foreach (LannoNex.PCAS.ServerInterface.ServiceInformation serviceInformation in serviceInformationList)
            {
                serviceInformationStringList.Add(serviceInformation.ToString());
            }
            serviceInformationStringArray = serviceInformationStringList.ToArray();
            return bOk;
        }

        private bool privateOpenServicesByStringArrays(string[] serviceInformationStringArray, out string[] serviceSessionInformationStringArray)
        {
            // convert the array of strings to a list of information storages
            List<LannoNex.PCAS.ServerInterface.ServiceInformation> serviceInformationList = new List<LannoNex.PCAS.ServerInterface.ServiceInformation>();
            LannoNex.PCAS.ServerInterface.ServiceInformation serviceInformation;
            foreach (string serviceInformationString in serviceInformationStringArray)
            {
                serviceInformation = new LannoNex.PCAS.ServerInterface.ServiceInformation();
                // Strings that fail to parse are dropped without notice, so three input strings
                // with one unparsable leave only two services in the list passed to OpenServices.
                if (LannoNex.PCAS.ServerInterface.ServiceInformation.PCASFromString(serviceInformationString, out serviceInformation))
                {
                    serviceInformationList.Add(serviceInformation);
                }
            }
            // launch the services
            List<LannoNex.PCAS.ServerInterface.ServiceSessionInformation> serviceSessionInformationList = new List<LannoNex.PCAS.ServerInterface.ServiceSessionInformation>();
            // Services are always opened with the XMLContainer command object type.
            bool bOk = myClientAccessModule.OpenServices(serviceInformationList, LannoNex.PCAS.ServerInterface.CommandObjectType.XMLContainer, out serviceSessionInformationList);
            // convert the list of information storages to an array of string
            List<string> serviceSessionInformationStringList = new List<string>();
            // Each session is returned as its ToString text, in the order the module lists them.
            foreach (LannoNex.PCAS.ServerInterface.ServiceSessionInformation serviceSessionInformation in serviceSessionInformationList)
            {
                serviceSessionInformationStringList.Add(serviceSessionInformation.ToString());
            }
            serviceSessionInformationStringArray = serviceSessionInformationStringList.ToArray();
            return bOk;
        }

        private bool privateDoServiceCommand(uint sessionNumber, uint serviceCommandID, object commandParameters, out object commandResults)
        {
            // Arguments and results pass through unchanged, with no conversion in either
            // direction.
            return myClientAccessModule.DoServiceCommand(sessionNumber, serviceCommandID, commandParameters, out commandResults);
        }

        /// <summary>
        /// Read from the module on each access, not stored here.
        /// </summary>
        public string Address
        {
            get { return myClientAccessModule.Address; }
        }

        public UInt16 Port
        {
            get { return myClientAccessModule.Port; }
        }


        /// <summary>
        /// The only state of the class, created once in the constructor and used by every method
        /// and property.
        /// </summary>
        private LannoNex.AdminServer.Common.Cam.ClientAccessModule myClientAccessModule;
    }
}
