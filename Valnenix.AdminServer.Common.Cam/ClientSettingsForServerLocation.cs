/*
 * Locates candidate servers and maintains the client's stored server list. Three methods search
 * the global catalog of the current forest or domain for objects whose keywords hold an expanded
 * brand token joined to ServerGuid.TheGuid. Each builds a ServerInfo from a match's
 * serviceBindingInformation. The registry methods read the stored list as ServerInfo or
 * ConnectionFailureInfo entries and rewrite it in priority order. GetServerAddressFromADS and
 * GetServerAddressFromRegistry gather candidates into failure-info lists and pass them to
 * ClientAccessModule.FindFirstUsableServer, which chooses the server.
 */
using System;
using System.Collections.Generic;
using Valnenix.PCAS.ServerInterface;
using Valnenix.General.ActiveDirectory;
using Valnenix.Diagnostics;
using System.DirectoryServices;
using Valnenix.AdminServer.Common.Tokeniser;
using Valnenix.General;
using Valnenix.AdminServer.Brand.Common.ResBr;

namespace Valnenix.AdminServer.Common.Cam
{
    /// <summary>
    /// Helper functions for locating servers.
    /// </summary>
    public class ClientSettingsForServerLocation
    {
        /// <summary>
        /// The names are appended after a space before expansion, so they also pass through
        /// ExpandTokenisedString.
        /// </summary>
        public static string ErrorServerAlreadyPresent(string machineNames)
        {
            return Expander.ExpandTokenisedString(TokenisedStrings.ERR_SERVER_ALREADY_EXISTS + " " + machineNames);
        }

        //------------------------------------------------------------------------------
        public bool GetListOfAdvertisedServers(char itemSeparator, out Result result, out string machineNames)
        {
            // Both outputs start empty, so a search with no matches returns true with an empty
            // string.
            result = new Result();
            machineNames = "";

            try
            {
                // put the machine names in a string ...
                using (DirectorySearcher directorySearcher = new DirectorySearcher(new DirectoryEntry("GC://" + ADCoreProvider.ForestOrDomainName)))
                {
                    // An equality filter that matches objects whose keywords attribute contains
                    // the expanded token immediately followed by the GUID, with no separator.
                    directorySearcher.Filter = "(keywords="
                        + Expander.ExpandTokenisedString(ResourceObjects.IDS_BRAND_STR_AD_SCP_MOD)
                        + ServerGuid.TheGuid
                        + ")";

                    using (SearchResultCollection searchResults = directorySearcher.FindAll())
                    {
                        if (searchResults == null)
                            return true;

                        foreach (SearchResult searchResult in searchResults)
                        {
                            using (DirectoryEntry entry = searchResult.GetDirectoryEntry())
                            {
                                string serviceBindingInformation = (string)entry.Properties["serviceBindingInformation"].Value;

                                // The separator goes only between entries. Two matches give A, the
                                // separator, then B, where A and B are the BracketString forms,
                                // with no trailing separator.
                                if (machineNames != "")
                                {
                                    machineNames += itemSeparator;
                                }

                                machineNames += StringOperations.BracketString(new ServerInfo(serviceBindingInformation, ServerInfo.ServerLocationSource.AD).ToString());
                            }
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                // Any failure, from binding to the directory to a missing property, returns false
                // with the exception text in result. machineNames keeps whatever was built before
                // the failure.
                result = new Result(Expander.ExpandTokenisedString(TokenisedStrings.ERR_FAILED_TO_GET_SERVER_LIST_FROM_ADS + " " + ex.Message));
                return false;
            }

            return true;
        }

        //------------------------------------------------------------------------------
        public bool GetSingleADSServer(out ServerInfo serverInfo)
        {
            try
            {
                // put the machine names in a string ...
                using (DirectorySearcher directorySearcher = new DirectorySearcher(new DirectoryEntry("GC://" + ADCoreProvider.ForestOrDomainName)))
                {
                    directorySearcher.Filter = "(keywords="
                        + Expander.ExpandTokenisedString(ResourceObjects.IDS_BRAND_STR_AD_SCP_MOD)
                        + ServerGuid.TheGuid
                        + ")";

                    using (SearchResultCollection searchResults = directorySearcher.FindAll())
                    {
                        // Only a single match counts. No matches or several matches fall through
                        // and return false with serverInfo null.
                        if ((searchResults != null) && (searchResults.Count == 1))
                        {
                            using (DirectoryEntry entry = searchResults[0].GetDirectoryEntry())
                            {
                                string serviceBindingInformation = (string)entry.Properties["serviceBindingInformation"].Value;

                                serverInfo = new ServerInfo(serviceBindingInformation, ServerInfo.ServerLocationSource.AD);
                        
                                // SPECIAL SPECIAL CASE ... If we find a service in ADS, then we write it to the top of the registry's candidate list
                                List<ServerInfo> persistedServerList = GetServerListFromRegistry();

                                // Copied into a local because anonymous methods cannot use out
                                // parameters.
                                ServerInfo foundServer = serverInfo;
                                // Servers are compared by their ToString text.
                                int matchIndex = persistedServerList.FindIndex(delegate(ServerInfo si) { return si.ToString() == foundServer.ToString(); });
                        
                                if (matchIndex == -1) // we didn't find it ...
                                {
                                    // Inserted at the front so that PutServerListToRegistry gives
                                    // it priority 1. A server already in the list keeps its
                                    // position.
                                    persistedServerList.Insert(0, serverInfo);

                                    PutServerListToRegistry(persistedServerList);
                                }


                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // After D.E is called, the method falls through and returns false with serverInfo
                // null.
                D.E(e.Message);
            }

            serverInfo = null;
            return false;
        }

        //------------------------------------------------------------------------------
        public bool GetServerAddressFromADS(ApplicationInfo applicationInfo,
                    List<ConnectionFailureInfo> failedAddresses,
                    out ServerInfo serverAddress, 
                    ConnectionProgress connectionProgress)
        {
            serverAddress = null;
            // Receives FindFirstUsableServer's module output but is not passed back to the caller.
            ClientAccessModule camIfSuccessful;

                // put the machine names in a string ...
                using (DirectorySearcher directorySearcher = new DirectorySearcher(new DirectoryEntry("GC://" + ADCoreProvider.ForestOrDomainName)))
                {
                    directorySearcher.Filter = "(keywords="
                        + Expander.ExpandTokenisedString(ResourceObjects.IDS_BRAND_STR_AD_SCP_MOD)
                        + ServerGuid.TheGuid
                        + ")";

                    using (SearchResultCollection searchResults = directorySearcher.FindAll())
                    {
                        if (searchResults == null)
                            return false;

                        foreach (SearchResult searchResult in searchResults)
                        {
                            using (DirectoryEntry entry = searchResult.GetDirectoryEntry())
                            {
                                try
                                {
                                    string serviceBindingInformation = (string)entry.Properties["serviceBindingInformation"].Value;

                                    serverAddress = new ServerInfo(serviceBindingInformation, ServerInfo.ServerLocationSource.AD);

                                    // Candidates are appended to the caller's list, so entries it
                                    // already holds are tried as well. serverAddress ends up
                                    // pointing at the last readable entry until
                                    // FindFirstUsableServer overwrites it.
                                    failedAddresses.Add(new ConnectionFailureInfo(serverAddress));
                                }
                                catch
                                {
                                    // An unreadable entry is skipped; the others are still tried.
                                    continue;
                                }
                            }
                        }
                    }
                }

            // Exceptions from the directory search itself are not caught here and reach the
            // caller.
            return ClientAccessModule.FindFirstUsableServer(applicationInfo, failedAddresses, connectionProgress, out serverAddress, out camIfSuccessful);
        }

        //------------------------------------------------------------------------------
        public List<ConnectionFailureInfo> GetFailureListFromRegistry()
        {
            List<ServerInfo> servers = ASRegistryManager.Client_GetServerListFromRegistry();

            if (servers != null)
            {
                List<ConnectionFailureInfo> failureList = new List<ConnectionFailureInfo>();

                foreach (ServerInfo serverInfo in servers)
                {
                    failureList.Add(new ConnectionFailureInfo(serverInfo));
                }

                return failureList;
            }

            // No list in the registry gives an empty list, which the callers enumerate directly.
            return new List<ConnectionFailureInfo>();
        }

        //------------------------------------------------------------------------------
        public List<ServerInfo> GetServerListFromRegistry()
        {
            List<ServerInfo> addressList = new List<ServerInfo>();

            // Unwraps the server from each entry, which gives an empty list when the registry
            // holds none.
            foreach (ConnectionFailureInfo failed in GetFailureListFromRegistry())
            {
                addressList.Add(failed.Server);
            }

            return addressList;
        }

        //------------------------------------------------------------------------------
        public void PutServerListToRegistry(List<ServerInfo> serverList)
        {
            // The stored list is cleared before it is rewritten, so entries missing from
            // serverList are dropped.
            ASRegistryManager.Client_ClearServerListFromRegistry();

            UInt32 priorityCounter = 0;
            foreach (ServerInfo serverInfo in serverList)
            {
                // Pre-increment numbers priorities from 1. A three-item list is written as
                // priorities 1, 2 and 3 in list order.
                ASRegistryManager.Client_PutServerAddressInRegistry(serverInfo, ++priorityCounter);
            }
        }

        //------------------------------------------------------------------------------
        public bool GetServerAddressFromRegistry(ApplicationInfo applicationInfo,
        List<ConnectionFailureInfo> failedAddresses,
        bool forceLocalConnection,
        ConnectionProgress connectionProgress,
        out ServerInfo serverAddress, 
        out ClientAccessModule camIfSuccessful)
        {
            camIfSuccessful = null;
            serverAddress = null;


            List<ConnectionFailureInfo> localFailureList = new List<ConnectionFailureInfo>();


            // Forcing a local connection uses only the registry's local server address. If there
            // is none, the candidate list stays empty.
            if (forceLocalConnection)
            {
                serverAddress = ASRegistryManager.Client_GetLocalServerAddressFromRegistry();

                if (serverAddress != null)
                {
                    ConnectionFailureInfo failureInfo = new ConnectionFailureInfo(serverAddress);

                    localFailureList.Add(failureInfo);
                }
            }
            else
            {
                // This is empty when the registry holds no list.
                localFailureList = GetFailureListFromRegistry();
            }

            // On success, the candidates tried here are not added to failedAddresses.
            if (ClientAccessModule.FindFirstUsableServer(applicationInfo, localFailureList, connectionProgress, out serverAddress, out camIfSuccessful))
            {
                return true;
            }

            // On failure, every candidate tried here is appended to the caller's failedAddresses.
            failedAddresses.AddRange(localFailureList);

            return false;
        }
    }
}
