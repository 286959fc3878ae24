/*
 * Locates admin servers for a client from two sources. One is service entries in Active Directory,
 * found by a global catalog search whose keywords filter is a branded prefix followed by
 * ServerGuid.TheGuid. The other is an ordered server list kept in the registry through
 * ALVIRIORegistryManager. Candidates are wrapped in ConnectionFailureInfo and handed to
 * ClientAccessModule.FindFirstUsableServer to choose one. The directory path adds its entries to
 * the caller's failedAddresses before trying them, while the registry path adds its candidates
 * only when none was usable. GetSingleADSServer also writes a newly found server to the front of
 * the stored registry list.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.DirectoryServices;
using LannoNex.General;
using LannoNex.AdminServer.Brand.Common.ResBr;
using LannoNex.PCAS.ServerInterface;
using LannoNex.Diagnostics;
using LannoNex.General.ActiveDirectory;
using LannoNex.AdminServer.Common.Tokeniser;

namespace LannoNex.AdminServer.Common.Cam
{
    public class ClientSettingsForServerLocation
    {
        //#################################################################################    
        public static String ErrorServerAlreadyPresent(string machineNames)
        {
            // The token and the names are joined before expansion, so the names go through the
            // expander too.
            return Expander.ExpandTokenisedString(TokenisedStrings.ERR_SERVER_ALREADY_EXISTS + " " + machineNames);
        }

        //#################################################################################    
        public bool GetListOfAdvertisedServers(char itemSeparator, out Result result, out string machineNames)
        {
            // Both outs are set first, so a search that finds nothing returns true with an empty
            // name list and a default Result.
            result = new Result();
            machineNames = "";

            // ( Get the list from the Active Directory server object, if it exists
            try
            {
                using (DirectorySearcher directorySearch = new DirectorySearcher(new DirectoryEntry("GC://" + ADCoreProvider.ForestOrDomainName)))
                {
                    // Matches entries whose keywords attribute equals the expanded brand prefix
                    // followed by the server GUID; the other two searches build the same filter.
                    directorySearch.Filter = "(keywords=" +
                                            Expander.ExpandTokenisedString(ResourceObjects.IDS_BRAND_STR_AD_SCP_MOD) +
                                            ServerGuid.TheGuid +
                                            ")";

                    using (SearchResultCollection searchResults = directorySearch.FindAll())
                    {
                        if (searchResults == null)
                        {
                            return true;
                        }

                        foreach (SearchResult searchResult in searchResults)
                        {
                            // Get server info from directory
                            using (DirectoryEntry entry = searchResult.GetDirectoryEntry())
                            {
                                // ServerInfo is built from this binding string. If building it
                                // throws, the catch below ends the whole listing.
                                string serviceBindingInformation = (string)entry.Properties["serviceBindingInformation"].Value;

                                // Get currently defined servers
                                if (machineNames != "")
                                {
                                    // The separator goes only between items. With ';' and entries
                                    // A and B the result is A, then ';', then B, each formatted by
                                    // BracketString.
                                    machineNames += itemSeparator;
                                }
                                machineNames += StringOperations.BracketString(new ServerInfo(serviceBindingInformation , ServerInfo.ServerLocationSource.ActiveDirectoryServices).ToString());
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // On any exception the result carries the error text plus the exception message,
                // and machineNames keeps whatever was joined before the failure.
                result = new Result(Expander.ExpandTokenisedString(TokenisedStrings.ERR_FAILED_TO_GET_SERVER_LIST_FROM_ADS + " " + e.Message));
                return false;
            }

            return true;
        }

        //#################################################################################    
        public bool GetSingleADSServer(out ServerInfo serverInfo)
        {
            // ( Get the list from the Active Directory server object, if it exists
            // Is there just one listing in the directory
            try
            {
                // Succeeds only when the search returns exactly one entry. Zero or several
                // entries, or any exception, give false with serverInfo null, and the registry is
                // then left alone.
                using (DirectorySearcher directorySearch = new DirectorySearcher(new DirectoryEntry("GC://" + ADCoreProvider.ForestOrDomainName)))
                {
                    directorySearch.Filter = "(keywords=" +
                                            Expander.ExpandTokenisedString(ResourceObjects.IDS_BRAND_STR_AD_SCP_MOD) +
                                            ServerGuid.TheGuid +
                                            ")";

                    using (SearchResultCollection searchResults = directorySearch.FindAll())
                    {
                        // Exactly one entry found in the directory ?
                        if ((searchResults != null) && (searchResults.Count == 1))
                        {
                            SearchResult searchResult = searchResults[0];

                            // Get server info from directory
                            using (DirectoryEntry entry = searchResult.GetDirectoryEntry())
                            {
                                string serviceBindingInformation = (string)entry.Properties["serviceBindingInformation"].Value;

                                serverInfo = new ServerInfo(serviceBindingInformation, ServerInfo.ServerLocationSource.ActiveDirectoryServices);

                                // Check persisted lists for presence of added server before accepting it

                                List<ServerInfo> persistedServerList = GetServerListFromRegistry();
                                // An out parameter cannot be used inside an anonymous method, so
                                // the comparison captures this local copy.
                                ServerInfo tmpServerInfo = serverInfo;

                                // Two servers count as the same when their ToString values match.
                                int index = persistedServerList.FindIndex(delegate(ServerInfo si)
                                {
                                    return si.ToString() == tmpServerInfo.ToString();
                                });


                                // Is this a new server that needs adding to the registry
                                if (index == -1)
                                {
                                    // Add the new server at the top of the registry more recent list
                                    persistedServerList.Insert(0, serverInfo);

                                    // Persist
                                    PutServerListToRegistry(persistedServerList);
                                }

                                // Returns true whether or not the server was new to the registry.
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The message is logged through D.E, and the method falls through to the failure
                // return.
                D.E(e.Message);
            }

            serverInfo = null;

            return false;
        }

        //#################################################################################    
        public bool GetServerAddressFromADS(ApplicationInfo applicationInfo, List<ConnectionFailureInfo> failedAddresses, out ServerInfo serverAddress, ConnectionProgress connectionProgress)
        {
            // Unlike the other two searches, this one has no catch around the directory search, so
            // a failing search throws to the caller. Each entry that parses is appended to the
            // caller's failedAddresses before any connection is tried.
            serverAddress = null;

            using (DirectorySearcher directorySearch = new DirectorySearcher(new DirectoryEntry("GC://" + ADCoreProvider.ForestOrDomainName)))
            {
                directorySearch.Filter = "(keywords=" +
                                        Expander.ExpandTokenisedString(ResourceObjects.IDS_BRAND_STR_AD_SCP_MOD) +
                                        ServerGuid.TheGuid +
                                        ")";

                using (SearchResultCollection searchResults = directorySearch.FindAll())
                {
                    if (searchResults == null)
                    {
                        return false;
                    }

                    foreach (SearchResult searchResult in searchResults)
                    {
                        // Get server info from directory
                        using (DirectoryEntry entry = searchResult.GetDirectoryEntry())
                        {
                            string serviceBindingInformation = (string)entry.Properties["serviceBindingInformation"].Value;

                            try
                            {
                                serverAddress = new ServerInfo(serviceBindingInformation, PCAS.ServerInterface.ServerInfo.ServerLocationSource.ActiveDirectoryServices);

                                failedAddresses.Add(new ConnectionFailureInfo(serverAddress));
                            }
                            catch
                            {
                                // A bad binding string skips that entry; the others are still tried.
                                continue;
                            }
                        }
                    }
                }
            }

            // Searches the whole failedAddresses list, including entries the caller added earlier.
            // serverAddress is overwritten with the server chosen, if any, and the module that
            // comes back is discarded.
            return ClientAccessModule.FindFirstUsableServer(applicationInfo, failedAddresses, connectionProgress, out serverAddress , out ClientAccessModule camIfSuccessful);
        }

        //#################################################################################    
        public List<ConnectionFailureInfo> GetFailureListFromRegistry()
        {
            // Each stored server is wrapped with no connection result yet; null from the registry
            // manager is passed on as null.
            List<ServerInfo> servers = ALVIRIORegistryManager.Client_GetServerListFromRegistry();

            if (servers != null)
            {
                List<ConnectionFailureInfo> output = new List<ConnectionFailureInfo>();

                foreach (ServerInfo serverInfo in servers)
                {
                    output.Add(new ConnectionFailureInfo(serverInfo));
                }

                return output;
            }

            return null;
        }

        //#################################################################################    
        public List<ServerInfo> GetServerListFromRegistry()
        {
            // Never returns null: a null failure list gives an empty list.
            List<ServerInfo> output = new List<ServerInfo>();
            List<ConnectionFailureInfo> serversFailure = GetFailureListFromRegistry();

            if (serversFailure != null)
            {
                foreach (ConnectionFailureInfo connectionFailureInfo in serversFailure)
                {
                    output.Add(connectionFailureInfo.Server);
                }
            }

            return output;
        }

        //#################################################################################    
        public void PutServerListToRegistry(List<ServerInfo> serverList)
        {
            // Clear the current list
            ALVIRIORegistryManager.Client_ClearServerListFromRegistry();

            // Write new list in ordered sequence
            uint itemNo = 0;

            // Items are numbered from 1 by pre-increment, so three servers are written as items 1,
            // 2 and 3 in list order.
            foreach (ServerInfo serverInfo in serverList)
            {
                ALVIRIORegistryManager.Client_PutServerAddressInRegistry(serverInfo, ++itemNo);
            }
        }

        //#################################################################################    
        public bool GetServerAddressFromRegistry(ApplicationInfo applicationInfo, List<ConnectionFailureInfo> failedAddresses, bool forceLocalConnection, ConnectionProgress connectionProgress, out ServerInfo serverAddress, out ClientAccessModule camIfSuccessful)
        {
            // With forceLocalConnection, the only candidate is the local server address from the
            // registry, or no candidate at all when that address is not set. Otherwise every
            // server in the stored list is a candidate.
            camIfSuccessful = null;
            serverAddress = null;

            List<ConnectionFailureInfo> extraFailedAddresses = new List<ConnectionFailureInfo>();

            // Force Local Pre-connection check
            if (forceLocalConnection)
            {
                ServerInfo localServerAddress = ALVIRIORegistryManager.Client_GetLocalServerAddressFromRegistry();
                if(localServerAddress != null)
                {
                    ConnectionFailureInfo localConnectionFailureInfo = new ConnectionFailureInfo(localServerAddress);

                    // Only local connections allowed
                    extraFailedAddresses.Add(localConnectionFailureInfo);
                }
            }

            // Force Local type connection - let it carry on
            // Otherwise - add server list

            else
            {
                // Empty when the registry holds no list: the registry manager then returns an
                // empty list, so this is never null.
                extraFailedAddresses = GetFailureListFromRegistry();
            }

            // On success the caller's failedAddresses is left unchanged; only when no candidate
            // works are the candidates appended to it.
            if(ClientAccessModule.FindFirstUsableServer(applicationInfo, extraFailedAddresses,connectionProgress,out serverAddress, out camIfSuccessful))
            {
                return true;
            }

            failedAddresses.AddRange(extraFailedAddresses);

            return false;
        }
        //#################################################################################    
    }
}
