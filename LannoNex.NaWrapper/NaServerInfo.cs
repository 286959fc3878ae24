/*
 * Runs three queries against a server connection: whether it reports being clustered, which
 * vserver to target, and whether it answers at all. The methods treat failures differently.
 * IsClustered logs and rethrows them, SetVirtualServer logs and swallows them, and
 * CheckServerAvailability logs them and returns false. SetVirtualServer is the one method with a
 * side effect: it writes the chosen vserver name into the connection's Vserver property.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using LannoNex.Diagnostics;
using LannoNex.NaWrapper.Interfaces;

using NetApp.Manage;

namespace LannoNex.NaWrapper
{
    public class NaServerInfo : INaServerInfo
    {
        /// <summary>
        /// Returns true only when the is-clustered child of the system-get-version reply is exactly
        /// the lowercase text "true"; any other content counts as not clustered.
        /// </summary>
        public bool IsClustered(INaServer server)
        {
            Logger.MethodStart("NaServerHelper.IsClustered");

            try
            {
                var systemVersion = new NaElement("system-get-version");
                NaElement response = server.InvokeElem(systemVersion);
                return (response.GetChildContent("is-clustered") == "true");
            }
            catch (NaAuthException e)
            {
                Logger.Write("Authorization Failed: " + e.Message, TraceLevel.Error);
                throw;
            }
            catch (NaApiFailedException e)
            {
                Logger.Write("API FAILED: " + e.Message, TraceLevel.Error);
                throw;
            }
            catch (Exception e)
            {
                Logger.Write("Unexpected error: " + e.Message, TraceLevel.Error);
                throw;
            }
            finally
            {
                Logger.MethodEnd("NaServerHelper.IsClustered");
            }
        }

        /// <summary>
        /// Asks for at most one vserver and reads only its name. With a uuid the query is narrowed
        /// to that uuid; with null or empty it matches any vserver and the first one returned is
        /// used.
        /// </summary>
        public void SetVirtualServer(INaServer server, string vServerId)
        {
            Logger.MethodStart("NaServerHelper.SetVirtualServer");

            try
            {
                var vServerRequest = new NaElement("vserver-get-iter");
                var desAttributes = new NaElement("desired-attributes");
                vServerRequest.AddChildElement(desAttributes);
                var vServerAttributes = new NaElement("vserver-info");
                desAttributes.AddChildElement(vServerAttributes);

                // An empty vserver-name under desired-attributes limits each returned record to
                // that one field.
                vServerAttributes.AddNewChild("vserver-name", string.Empty);

                // Only one record is requested, since just the first match is used.
                vServerRequest.AddNewChild("max-records", "1");

                if (!string.IsNullOrEmpty(vServerId))
                {
                    var queryElem = new NaElement("query");
                    vServerRequest.AddChildElement(queryElem);
                    var vsInfo = new NaElement("vserver-info");
                    queryElem.AddChildElement(vsInfo);
                    vsInfo.AddNewChild("uuid", vServerId);
                }

                NaElement response = server.InvokeElem(vServerRequest);

                bool foundServer = false;

                NaElement numRecords = response.GetChildByName("num-records");

                // Content "0" means nothing matched; any other content goes on to read the
                // attributes list.
                if (numRecords.GetContent() != "0")
                {
                    List<NaElement> attributes = response.GetChildByName("attributes-list").GetChildren();

                    if (attributes.Count > 0)
                    {
                        // Changes the passed-in connection: its Vserver becomes the name in the
                        // first returned record.
                        server.Vserver = attributes[0].GetChildContent("vserver-name");
                        Logger.Write("Found VServer! Name:" + server.Vserver, TraceLevel.Info);
                        foundServer = true;
                    }
                }

                if (!foundServer)
                {
                    Logger.Write("Unable to find correct VServer", TraceLevel.Error);
                    // When a specific uuid matched nothing, the call repeats with null to fall
                    // back to any vserver. That null call cannot recurse again because this check
                    // fails for it, so at most two requests are made.
                    if (!string.IsNullOrEmpty(vServerId))
                    {
                        SetVirtualServer(server, null);
                    }
                }
            }
            catch (NaAuthException e)
            {
                Logger.Write("Authorization Failed: " + e.Message, TraceLevel.Error);
            }
            catch (NaApiFailedException e)
            {
                Logger.Write("API FAILED: " + e.Message, TraceLevel.Error);
            }
            catch (Exception e)
            {
                Logger.Write("Unexpected error: " + e.Message, TraceLevel.Error);
            }
            finally
            {
                Logger.MethodEnd("NaServerHelper.SetVirtualServer");
            }
        }

        /// <summary>
        /// Sends system-get-version and ignores the reply; reaching the return means the server
        /// answered, and an exception of any kind becomes false.
        /// </summary>
        public bool CheckServerAvailability(INaServer naServer)
        {
            try
            {
                // An easy way to get it to fail if a storage device was not found.
                var request = new NaElement("system-get-version");
                naServer.InvokeElem(request);
                return true;
            }
            catch (NaAuthException e)
            {
                Logger.Write("Authorization Failed: " + e.Message, TraceLevel.Error);
                return false;
            }
            catch (NaApiFailedException e)
            {
                Logger.Write("API FAILED: " + e.Message, TraceLevel.Error);
                return false;
            }
            catch (Exception e)
            {
                Logger.Write("Unexpected error: " + e.Message, TraceLevel.Error);
                return false;
            }
        }
    }
}
