using System;
using System.Collections.Generic;
using System.Windows.Forms;
using LannoNex.Diagnostics;
using LannoNex.General;
using LannoNex.PCAS.ServerInterface;
using LannoNex.AdminServer.Common.Tokeniser;
using ServerTokens = Valnenix.AdminServer.Tokeniser.TokenisedStrings;

namespace LannoNex.AdminServer.Common.Cam
{
    /// <summary>
    /// Chooses the server that ClientAccessModule.Connect tries next: the caller's explicit server;
    /// else, when the caller allows it, a server advertised in Active Directory; else the first
    /// usable server of the user's list (only the local server when a local connection is forced).
    /// When none is usable, or with manage set, the user picks, removes or enters a server through
    /// message boxes, or through console text in console mode.
    /// </summary>
    public class ServerLocator
    {
        /// <summary>
        /// Ports below this one are reserved, as RESERVED_PORT_NUMBER tells the user.
        /// </summary>
        private const ushort LOWEST_PORT_NUMBER = 1024;

        private bool myConsoleMode;

        /// <summary>
        /// True with an address: try it (camIfSuccessful, when set, already holds a connection to
        /// it). True with null: nothing found; Connect then offers to manage or asks again. False:
        /// give up.
        /// </summary>
        public bool GetServerAddress(ApplicationInfo applicationInfo, bool forceLocalHostConnection, bool useADS, ref bool callerFlagForADS,
                                     bool manage, ConnectionProgress connectionProgress, ServerInfo optionalServerInfo, string lastResult,
                                     out ServerInfo serverAddress, out ClientAccessModule camIfSuccessful)
        {
            const string METHOD = "ServerLocator::GetServerAddress";
            Logger.MethodStart(METHOD, applicationInfo, forceLocalHostConnection, useADS, callerFlagForADS, manage, optionalServerInfo, lastResult);
            bool bSuccess = true;
            serverAddress = null;
            camIfSuccessful = null;
            try
            {
                myConsoleMode = connectionProgress.ConsoleMode;
                if (optionalServerInfo != null)
                {
                    serverAddress = optionalServerInfo;
                    return true;
                }

                ClientSettingsForServerLocation settings = new ClientSettingsForServerLocation();
                List<ConnectionFailureInfo> failedAddresses = new List<ConnectionFailureInfo>();
                if (forceLocalHostConnection)
                {
                    if (settings.GetServerAddressFromRegistry(applicationInfo, failedAddresses, true, connectionProgress, out serverAddress, out camIfSuccessful))
                    {
                        return true;
                    }
                    Tell(Expander.ExpandTokenisedString(ServerTokens.ERR_SERVERLOCATION_NOTKNOWN), Expander.ExpandTokenisedString(ServerTokens.CAP_BAD_SERVERINFO));
                    bSuccess = false;
                    return false;
                }

                if (!manage)
                {
                    if (useADS && ServerFromADS(settings, applicationInfo, failedAddresses, connectionProgress, out serverAddress))
                    {
                        return true;
                    }
                    if (settings.GetServerAddressFromRegistry(applicationInfo, failedAddresses, false, connectionProgress, out serverAddress, out camIfSuccessful))
                    {
                        return true;
                    }
                    // With no server known at all, a single advertised server joins the user's
                    // list and is used, and the caller learns that the server is found through
                    // Active Directory.
                    if (failedAddresses.Count == 0 && settings.GetSingleADSServer(out serverAddress))
                    {
                        callerFlagForADS = true;
                        return true;
                    }
                    // Connect tells that no advertised server answered and offers to manage.
                    if (useADS)
                    {
                        return true;
                    }
                }
                bSuccess = ManageServers(settings, out serverAddress);
                return bSuccess;
            }
            finally
            {
                Logger.MethodEnd(METHOD, bSuccess);
            }
        }

        /// <summary>
        /// A directory that cannot be reached counts as no advertised server.
        /// </summary>
        private bool ServerFromADS(ClientSettingsForServerLocation settings, ApplicationInfo applicationInfo, List<ConnectionFailureInfo> failedAddresses,
                                   ConnectionProgress connectionProgress, out ServerInfo serverAddress)
        {
            try
            {
                return settings.GetServerAddressFromADS(applicationInfo, failedAddresses, out serverAddress, connectionProgress);
            }
            catch (Exception e)
            {
                D.E(e.Message);
                serverAddress = null;
                return false;
            }
        }

        /// <summary>
        /// Offers each server of the user's list in turn (Yes: use it, No: offer to remove it,
        /// Cancel: stop), then offers to enter a new one. The chosen server moves to the top of the
        /// list. An entry that is not valid is told to the user and gives true with no server, so
        /// Connect asks again.
        /// </summary>
        private bool ManageServers(ClientSettingsForServerLocation settings, out ServerInfo serverAddress)
        {
            serverAddress = null;
            List<ServerInfo> servers = settings.GetServerListFromRegistry();
            if (servers.Count == 0)
            {
                Tell(Expander.ExpandTokenisedString(TokenisedStrings.MSG_NO_KNOWN_ADDRESS), Expander.ExpandTokenisedString(TokenisedStrings.CAP_CONNECTION_REGISTRY));
            }
            foreach (ServerInfo server in servers.ToArray())
            {
                DialogResult answer = Ask(Expander.ExpandTokenisedString(TokenisedStrings.MSG_LIST_OF_KNOWN_SERVERS) + "\r\n" +
                                          ServerInfo.StringFromLocationSource(server.LocationSource) + ": " + server.AddressAndPort(),
                                          Expander.ExpandTokenisedString(TokenisedStrings.CAP_CONFIRM), MessageBoxButtons.YesNoCancel);
                if (answer == DialogResult.Yes)
                {
                    serverAddress = server;
                    PutFirst(settings, servers, server);
                    return true;
                }
                if (answer != DialogResult.No)
                {
                    break;
                }
                if (Ask(Expander.ExpandTokenisedString(TokenisedStrings.QUERY_ARE_YOU_SURE_REMOVE_CONNECTION) + " '" + server.AddressAndPort() + "'?",
                        Expander.ExpandTokenisedString(TokenisedStrings.CAP_ABOUT_TO_REMOVE_CONNECTION), MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    servers.Remove(server);
                    settings.PutServerListToRegistry(servers);
                }
            }

            if (Ask(Expander.ExpandTokenisedString(ServerTokens.MSG_Q_SPECIFYSERVER), Expander.ExpandTokenisedString(TokenisedStrings.CAP_CONFIRM),
                    MessageBoxButtons.YesNo) != DialogResult.Yes)
            {
                return false;
            }
            string address = Input(Expander.ExpandTokenisedString(TokenisedStrings.CAP_SERVER_ADDRESS));
            if (string.IsNullOrWhiteSpace(address))
            {
                Tell(Expander.ExpandTokenisedString(ServerTokens.ERR_SERVERLOCATION_NOTKNOWN), Expander.ExpandTokenisedString(ServerTokens.CAP_BAD_SERVERINFO));
                return true;
            }
            ushort port;
            if (!ushort.TryParse(Input(Expander.ExpandTokenisedString(TokenisedStrings.NAME_PORT_NUMBER)), out port))
            {
                Tell(Expander.ExpandTokenisedString(TokenisedStrings.ERR_INVALID_PORT), Expander.ExpandTokenisedString(TokenisedStrings.CAP_INVALID_PORT));
                return true;
            }
            if (port < LOWEST_PORT_NUMBER)
            {
                Tell(Expander.ExpandTokenisedString(TokenisedStrings.RESERVED_PORT_NUMBER), Expander.ExpandTokenisedString(TokenisedStrings.CAP_INVALID_PORT));
                return true;
            }

            ServerInfo entered = new ServerInfo(address.Trim(), port, ServerInfo.ServerLocationSource.ManuallyEntered);
            if (servers.Exists(delegate(ServerInfo si) { return si.ToString() == entered.ToString(); }))
            {
                Tell(ClientSettingsForServerLocation.ErrorServerAlreadyPresent(entered.AddressAndPort()), Expander.ExpandTokenisedString(TokenisedStrings.CAP_CONNECTION_MANUAL));
            }
            PutFirst(settings, servers, entered);
            serverAddress = entered;
            return true;
        }

        /// <summary>
        /// The list is kept most recent first, with one entry per address and port.
        /// </summary>
        private static void PutFirst(ClientSettingsForServerLocation settings, List<ServerInfo> servers, ServerInfo server)
        {
            servers.RemoveAll(delegate(ServerInfo si) { return si.ToString() == server.ToString(); });
            servers.Insert(0, server);
            settings.PutServerListToRegistry(servers);
        }

        private void Tell(string message, string caption)
        {
            DialogResult ignored;
            new ClientAccessModuleErrorHandler(myConsoleMode).ShowError(message, message, caption, MessageBoxButtons.OK, MessageBoxIcon.Information, null, out ignored);
        }

        /// <summary>
        /// In console mode the answer is read from the console: y is Yes, n is No, anything else
        /// (or no input) is Cancel.
        /// </summary>
        private DialogResult Ask(string question, string caption, MessageBoxButtons buttons)
        {
            if (!myConsoleMode)
            {
                return MessageBox.Show(question, caption, buttons, MessageBoxIcon.Question);
            }
            Console.WriteLine(caption);
            Console.Write(question + (buttons == MessageBoxButtons.YesNoCancel ? " [y/n/c] " : " [y/n] "));
            string answer = Console.ReadLine();
            if (answer != null && answer.Trim().StartsWith("y", StringComparison.OrdinalIgnoreCase))
                return DialogResult.Yes;
            if (answer != null && answer.Trim().StartsWith("n", StringComparison.OrdinalIgnoreCase))
                return DialogResult.No;
            return DialogResult.Cancel;
        }

        private string Input(string prompt)
        {
            if (!myConsoleMode)
            {
                return Microsoft.VisualBasic.Interaction.InputBox(prompt, Expander.ExpandTokenisedString(TokenisedStrings.CAP_CONNECTION_MANUAL), "", -1, -1);
            }
            Console.Write(prompt + " ");
            return Console.ReadLine();
        }
    }
}
