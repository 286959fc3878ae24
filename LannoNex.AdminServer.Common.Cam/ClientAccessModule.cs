/*
 * Connects a client to a remote administration server, keeps that connection alive, and opens and
 * drives service sessions on it. Connect loops: a ServerLocator picks a server,
 * ConnectToRemoteMachine builds a ClientServicesProvider and waits on it under a timeout, and then
 * the service list is fetched. Failures lead to a retry prompt, an ADS or manage fallback, or a
 * false result. After a successful Connect a thread-pool timer renews the connection every two
 * minutes. Later service calls need a live provider and a loaded service list, and only one batch
 * of services may be open until CloseServices runs. Every error is reported through
 * ClientAccessModuleErrorHandler, which shows a message box or writes to the console depending on
 * the mode given to Connect.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using LannoNex.Diagnostics;
using LannoNex.General;
using LannoNex.PCAS.ServerInterface;
using LannoNex.AdminServer.Common.Tokeniser;
using LannoNex.General.RAII;

namespace LannoNex.AdminServer.Common.Cam
{
    /// <summary>
    /// Sends one error either to a modal message box or to the console. The mode is fixed when the
    /// handler is built, so a handler made for console mode never shows a dialog.
    /// </summary>
    class ClientAccessModuleErrorHandler
    {
        private bool myIsConsoleMode;
        
        public ClientAccessModuleErrorHandler(bool consoleMode)
        {
            myIsConsoleMode = consoleMode;
        }

        /// <summary>
        /// Returns true only when a dialog was actually shown, because only then does dialogResult
        /// hold a real answer. In console mode it prints the caption and then the message, leaves
        /// dialogResult at Cancel and returns false, and callers treat that false as "no answer,
        /// give up".
        /// </summary>
        public bool ShowError(string guiMessage, string consoleMessage, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, 
                                                                string serverNameOrNull, out DialogResult dialogResult)
        {
            string addressString = "";
            // A known server name is put ahead of both the GUI and the console text as an extra
            // line, so the user can see which server failed.
            if (serverNameOrNull != null)
            {
                addressString = Expander.ExpandTokenisedString(TokenisedStrings.CAP_SERVER_NAME + serverNameOrNull + "\r\n");
            }

            // Set before the branch so the out parameter has a value on the console path too.
            dialogResult = DialogResult.Cancel;

            if (!myIsConsoleMode)
            {
                dialogResult = MessageBox.Show(addressString + guiMessage, caption, buttons, icon);
            }
            else
            {
                Console.WriteLine(caption);
                Console.WriteLine(addressString + consoleMessage);
                return false;
            }
            return true;
        }
    }


    /// <summary>
    /// Owns one connection to a server: the provider, the keep-alive timer, the cached service list
    /// and the open or closed state of the service sessions. Dispose or Disconnect drops the
    /// provider.
    /// </summary>
    public class ClientAccessModule : IDisposable
    {
        /// <summary>
        /// 2 * 60 * 1000 = 120,000 ms, so the timer renews the connection every two minutes while
        /// things work.
        /// </summary>
        private const int RENEWAL_RATE_NORMAL = 2 * 60 * 1000;
        /// <summary>
        /// 30,000 ms: after a failed renewal the next attempt comes sooner than the normal two
        /// minutes.
        /// </summary>
        private const int RENEWAL_RATE_ERROR = 30 * 1000;

        /// <summary>
        /// Connection timeout in seconds. Multiplied by TimeSpan.TicksPerSecond (10,000,000) it
        /// gives 300,000,000 ticks, used both as the CommsTimeOut limit and as the full span of the
        /// progress bar.
        /// </summary>
        private uint CONN_WAIT_SECONDS = 30;
        private ClientAccessModuleErrorHandler myErrorHandler;
        /// <summary>
        /// The order of this array sets the 1-based step number that SetConnectionProgress reports
        /// (machine name = 1, connect = 2, service list = 3). TaskProgress callers must expand the
        /// same tokens, because the match is by string equality.
        /// </summary>
        private string[] myTaskList =
        {
            Expander.ExpandTokenisedString(TokenisedStrings.MSG_DETERMINE_MACHINE_NAME),
            Expander.ExpandTokenisedString(TokenisedStrings.MSG_CONNECT_TO_REMOTEMACHINE),
            Expander.ExpandTokenisedString(TokenisedStrings.MSG_GET_SERVICELIST)
        };

        /// <summary>
        /// Set by BailOut, so that later validity checks fail quietly and show no "no service"
        /// error.
        /// </summary>
        private bool                                myBailingOut;
        private ClientServicesProvider              myClientServicesProvider;
        private System.Threading.Timer    myKeepAliveTimer;
        private ServerInfo                          myServerAddress;
        /// <summary>
        /// True between a successful open and CloseServices. While it is set, both open methods
        /// refuse to run.
        /// </summary>
        private bool                                myServicesAreOpen;
        /// <summary>
        /// The progress dialog that exists only for the duration of Connect's using block.
        /// TaskProgress does nothing while it is null.
        /// </summary>
        private ConnectionProgress                  myConnectionProgress;
        /// <summary>
        /// The progress object handed to the last ConnectToRemoteMachine call.
        /// SpinOnConnectionUpdate reads it from the CommsTimeOut callback.
        /// </summary>
        private ConnectionProgress                  mySpinConnectionProgress;
        /// <summary>
        /// Null until Connect fetches it. ServiceCount, GetInformationForService and
        /// GetSessionIDFromSessionNumber index it directly, so Connect must have succeeded before
        /// they are used.
        /// </summary>
        private List<ServiceInformation>            myServiceList;


        public ClientAccessModule()
        {
            const string METHOD = "ClientAccessModule::ClientAccessModule";
            Logger.MethodStart(METHOD);
            // A due time of Timeout.Infinite creates the timer disabled. It stays idle until Connect succeeds.
            // The callback runs on a thread-pool thread, so pings can overlap calls made from the
            // UI thread.
            myKeepAliveTimer = new System.Threading.Timer(new TimerCallback(KeepAlive), null, Timeout.Infinite, RENEWAL_RATE_NORMAL);
            myServicesAreOpen = false;
            myBailingOut = false;
            Logger.MethodEnd(METHOD);
        }

        /// <summary>
        /// The finalizer passes false, and Dispose(false) does nothing, so the provider is released
        /// only by Dispose() or Disconnect.
        /// </summary>
        ~ClientAccessModule()
        {
            Dispose(false);
        }

        /// <summary>
        /// Stops the keep-alive timer and marks the module as bailing out, so later calls return
        /// false without error dialogs. It does not disconnect the provider.
        /// </summary>
        public void BailOut()
        {
            const string METHOD = "ClientAccessModule::BailOut";
            Logger.MethodStart(METHOD);
            try
            {
                myBailingOut = true;
                if (myKeepAliveTimer != null)
                {
                    // Setting both due time and period to Infinite stops further callbacks. A tick
                    // that is already running is not interrupted.
                    myKeepAliveTimer.Change(Timeout.Infinite, Timeout.Infinite);
                }
            }
            finally
            {
                Logger.MethodEnd(METHOD);
            }
        }

        /// <summary>
        /// Returns true only once a server is connected and its service list has been fetched; that
        /// is also the only point where the keep-alive timer starts. callerFlagForADS is passed by
        /// ref to the locator, and once it turns true every later loop pass uses ADS.
        /// </summary>
        public bool Connect(ApplicationInfo applicationInfo, string progressAssemblyName, IntPtr parentControl, bool forceLocalHostConnection,
                            bool manage, bool consoleMode, ServerInfo optionalServerInfo, ref bool callerFlagForADS)
        {
            const string METHOD = "ClientAccessModule::Connect";
            Logger.MethodStart(METHOD, applicationInfo, progressAssemblyName, parentControl, forceLocalHostConnection,
                                       manage, consoleMode, optionalServerInfo, callerFlagForADS);
            bool bSuccess = true;

            try
            {
                // Created on every Connect. Every later error display in this class goes through
                // this handler, so those paths depend on Connect having run.
                myErrorHandler = new ClientAccessModuleErrorHandler(consoleMode);

                if (progressAssemblyName == null)
                {
                    progressAssemblyName = "";
                }

                // Copies the caller's flag as it is on entry; the ref flag itself can be changed
                // by the locator inside the loop.
                bool useADS = callerFlagForADS;

                // it's going to take a while
                using (new WaitCursor())
                using (myConnectionProgress = new ConnectionProgress(progressAssemblyName, parentControl, (ushort)myTaskList.Length, consoleMode))
                {
                    string lastResult = null;
                    ClientAccessModule  camIfSuccessful;
                    // Each pass asks the locator for a server and may get back an already
                    // connected module from it. When the locator returns false the loop ends and
                    // Connect fails. lastResult carries the previous provider error text into the
                    // next pass.
                    while (DetermineRemoteMachineName(applicationInfo, forceLocalHostConnection,
                                                      useADS, ref callerFlagForADS, manage, myConnectionProgress,
                                                      optionalServerInfo, lastResult, out camIfSuccessful))
                    {
                        // myServerAddress is null when the locator found nothing or progress
                        // reporting was stopped, so the connect attempt is skipped and the
                        // fallback below runs.
                        if (myServerAddress != null)
                        {
                            // get here if there was a chosen service.
                            myConnectionProgress.Show(true);

                            bool userCancelled = false;
                            if (ConnectToRemoteMachine(applicationInfo, new ConnectionFailureInfo(myServerAddress),
                                myConnectionProgress, camIfSuccessful,
                                out userCancelled))
                            {
                                // The provider must use the same GUI or console handler before
                                // GetServiceList can report errors.
                                myClientServicesProvider.SetErrorHandler(myErrorHandler);
                                lastResult = myClientServicesProvider.ErrorMessage;

                                // get here if we were able to connect to the Remote Machine.
                                if (TaskProgress(Expander.ExpandTokenisedString(TokenisedStrings.MSG_GET_SERVICELIST)) &&
                                    myClientServicesProvider.GetServiceList(!forceLocalHostConnection, out myServiceList))
                                {
                                    // First renewal comes 120,000 ms after connecting, then every
                                    // 120,000 ms.
                                    myKeepAliveTimer.Change(RENEWAL_RATE_NORMAL, RENEWAL_RATE_NORMAL);
                                    return true;
                                }
                                // Reached when fetching the list failed. With a provider error, a
                                // "No" or console mode (where ShowError returns false) ends
                                // Connect; a "Yes" falls through and loops with lastResult set.
                                if (myClientServicesProvider.HasAnError && !ShowErrorAndUserWantsToRetry(
                                    Expander.ExpandTokenisedString(TokenisedStrings.CAP_COMUNICATION_PROBLEM),
                                    myClientServicesProvider.ErrorMessage,
                                    myClientServicesProvider.MachineName))
                                {
                                    bSuccess = false;                       // Request unsuccessful.
                                    return false;                           // User could be promted with ADS connections dialog
                                }
                            }
                            // Set by ConnectToRemoteMachine when progress reporting or the spin
                            // wait was stopped; no fallback prompt follows.
                            if (userCancelled)
                            {
                                bSuccess = false;                           // Request unsuccessful.
                                return false;                               // user requested to abandon the connection dialog
                            }
                        }
                        myConnectionProgress.Show(false);
                        // Once the locator has switched the caller to ADS, every later pass uses
                        // ADS.
                        if (callerFlagForADS)
                        {
                            useADS = true;
                        }

                        // With ADS or an explicit server a failure is not retried silently.
                        // Console mode ends at once, while the GUI asks Yes/No and a Yes sets
                        // manage for the next pass.
                        if (useADS || optionalServerInfo != null)
                        {
                            string errString = Expander.ExpandTokenisedString(TokenisedStrings.ERR_AUTO_NO_ADVERT);
                            if (myServerAddress != null)
                            {
                                // With a known address the message becomes the connection-failed
                                // text followed by the address and port in quotes, for example
                                // 'host:port'.
                                errString = Expander.ExpandTokenisedString(TokenisedStrings.ERR_CONNECTION_FAILED + " '" +
                                            myServerAddress.AddressAndPort()) + "'.";
                            }
                            if (consoleMode)
                            {
                                Console.WriteLine(errString);
                                bSuccess = false;                           // Request unsuccessful.
                                return false;
                            }
                            DialogResult rslt;
                            if (!myErrorHandler.ShowError(errString + "\r\n" + Expander.ExpandTokenisedString(TokenisedStrings.MSG_Q_MANAGE), errString,
                                                            Expander.ExpandTokenisedString(TokenisedStrings.CAP_AUTO_CONNECTION), MessageBoxButtons.YesNo,
                                                            MessageBoxIcon.Hand, myServerAddress != null ? myServerAddress.AddressAndPort() : null, out rslt))
                            {
                                bSuccess = false;                           // Request unsuccessful.
                                return false;
                            }
                            if (rslt == DialogResult.No)
                            {
                                bSuccess = false;                           // Request unsuccessful.
                                return false;
                            }
                            manage = true;
                        }
                        // The explicit server is used for the first pass only, so later passes
                        // leave the choice to the locator.
                        optionalServerInfo = null;
                        myConnectionProgress.Show(true);
                    }
                    // Reached only when the locator returned false.
                    bSuccess = false;                               // Request unsuccessful.
                }
            }

            finally
            {
                Logger.MethodEnd(METHOD, bSuccess);
            }

            return false;
        }

        /// <summary>
        /// Uses serviceIndex as a position in the cached list. When it is out of range the out
        /// value is a fresh default instance and ShowError reports the error and returns false.
        /// </summary>
        public bool GetInformationForService(ushort serviceIndex, out ServiceInformation serviceInformation)
        {
            serviceInformation = new ServiceInformation();
            if (serviceIndex < myServiceList.Count)
            {
                serviceInformation = myServiceList[serviceIndex];
                return true;
            }
            return ShowError(Expander.ExpandTokenisedString(TokenisedStrings.ERR_INVALID_SERVICE_INDEX), null);
        }

        /// <summary>
        /// Asks the provider to close every session. The open flag is cleared only when the
        /// provider reports success, so after a failure the next open is still refused.
        /// </summary>
        public bool CloseServices()
        {
            const string METHOD = "ClientAccessModule::CloseServices";
            Logger.MethodStart(METHOD);
            bool bSuccess = false;
            try
            {
                if (!ServerConnectionIsValid())
                {
                    return false;
                }

                if (!myClientServicesProvider.CloseServiceSessions())
                {
                    return false;
                }

                myServicesAreOpen = false;
                bSuccess = true;
                return true;
            }
            finally
            {
                Logger.MethodEnd(METHOD, bSuccess);
            }
        }

        /// <summary>
        /// Hands back a new List object, so adding or removing entries does not change the cached
        /// list; the elements themselves are the same ones.
        /// </summary>
        public bool GetServiceList(out List<ServiceInformation> serviceList)
        {
            serviceList = null;
            if (!ServerConnectionIsValid())
            {
                return false;
            }

            if (myServiceList == null)
            {
                return ShowError(Expander.ExpandTokenisedString(TokenisedStrings.ERR_CONNECT_NO_SERVICE), null);
            }
            serviceList = new List<ServiceInformation>(myServiceList);
            return true;
        }

        /// <summary>
        /// Opens all requested services in one provider call. Session numbers follow the order of
        /// servicesToOpen, so three services get numbers 0, 1 and 2. If a mandatory service is
        /// missing, the whole batch is closed and sessions is emptied.
        /// </summary>
        public bool OpenServices(List<ServiceInformation> servicesToOpen, CommandObjectType commandObjectType, out List<ServiceSessionInformation> sessions)
        {
            sessions = new List<ServiceSessionInformation>();

            if (!ServerConnectionIsValid())
            {
                return false;
            }

            // Check if the list with services is loaded
            if (myServiceList == null)
            {
                return ShowError(Expander.ExpandTokenisedString(TokenisedStrings.ERR_CONNECT_NO_SERVICE), null);
            }

            if (WeHaveOpenServices())
            {
                return ShowError(Expander.ExpandTokenisedString(TokenisedStrings.ERR_MUSTCLOSE_BEFOREOPENING), null);
            }

            List<uint> serviceIDsToOpen = new List<uint>();
            foreach (ServiceInformation service in servicesToOpen)
            {
                serviceIDsToOpen.Add(service.ID);
                // sessions.Count read before Add is the zero-based position of this entry.
                sessions.Add(new ServiceSessionInformation(service.ID, (uint)sessions.Count, commandObjectType));
            }

            if (!myClientServicesProvider.OpenServiceSessions(serviceIDsToOpen, commandObjectType))
            {
                return ShowError(myClientServicesProvider.ErrorMessage, myClientServicesProvider.MachineName);
            }

            // Checks the cached list's mandatory services against the sessions built here, not
            // against what the server actually opened.
            if (!AllMandatoryServicesWereOpened(commandObjectType, sessions))
            {
                // Closing also clears myServicesAreOpen, so the caller can try another open.
                CloseServices();
                sessions.Clear();
                return false;
            }
            myServicesAreOpen = true;
            return true;
        }

        /// <summary>
        /// Same as the overload below, with error dialogs shown for an unknown name or a failed
        /// open.
        /// </summary>
        public bool OpenServiceByServiceName(string serviceName, CommandObjectType commandObjectType, out uint sessionNumber)
        {
            return OpenServiceByServiceName(serviceName, commandObjectType, true, out sessionNumber);
        }

        /// <summary>
        /// Opens the first service whose name matches exactly (ordinal, case-sensitive ==). Its
        /// session number is always 0. sessionNumber stays uint.MaxValue on every failure path.
        /// </summary>
        public bool OpenServiceByServiceName(string serviceName, CommandObjectType commandObjectType, bool showErrorIfNotKnown, out uint sessionNumber)
        {
            sessionNumber = uint.MaxValue;

            if (!ServerConnectionIsValid())
            {
                return false;
            }

            // Check if the list with services is loaded
            if (myServiceList == null)
            {
                return ShowError(Expander.ExpandTokenisedString(TokenisedStrings.ERR_CONNECT_NO_SERVICE), null);
            }

            if (WeHaveOpenServices())
            {
                return ShowError(Expander.ExpandTokenisedString(TokenisedStrings.ERR_MUSTCLOSE_BEFOREOPENING), null);
            }

            foreach (ServiceInformation serviceFromList in myServiceList)
            {
                if (serviceFromList.Name == serviceName)
                {
                    List<uint> serviceIDsToOpen = new List<uint>();
                    serviceIDsToOpen.Add(serviceFromList.ID);
                    if (myClientServicesProvider.OpenServiceSessions(serviceIDsToOpen, commandObjectType))
                    {
                        List<ServiceSessionInformation> sessions = new List<ServiceSessionInformation>();
                        sessions.Add(new ServiceSessionInformation(serviceFromList.ID, 0, commandObjectType));
                        sessionNumber = 0;
                    }
                    else if (showErrorIfNotKnown)
                    {
                        return ShowError(myClientServicesProvider.ErrorMessage, myClientServicesProvider.MachineName);
                    }
                    else
                    {
                        return false;
                    }
                    myServicesAreOpen = true;
                    return true;
                }
            }
            if (showErrorIfNotKnown)
            {
                return ShowError(Expander.ExpandTokenisedString(TokenisedStrings.ERR_SERVICE_NAME_UNKNOWN + serviceName + "'."), myClientServicesProvider.MachineName);
            }
            return false;
        }

        /// <summary>
        /// Needs both a provider and a loaded service list. It does not check whether the provider
        /// is still connected.
        /// </summary>
        public bool IsOkayToExecuteCommand()
        {
            if ((myClientServicesProvider == null) || (myServiceList == null))
            {
                return false;
            }
            return true;
        }

        public bool WeHaveOpenServices()
        {
            return myServicesAreOpen;
        }

        /// <summary>
        /// The session number must be lower than the number of cached services before the command
        /// is passed on. commandResults stays null on failure.
        /// </summary>
        public bool DoServiceCommand(uint sessionNumber, uint serviceCommandID, object commandParameters, out object commandResults)
        {
            commandResults = null;

            if (!ServerConnectionIsValid())
            {
                return false;
            }

            uint sessionID;
            if (GetSessionIDFromSessionNumber(sessionNumber, out sessionID))
            {
                if (myClientServicesProvider.DoServiceCommand(sessionNumber, serviceCommandID, commandParameters, out commandResults))
                {
                    return true;
                }
            }
            return false;
        }

        //
        // This is a bit gnarly: the whole connection dialogue process is external (kept in the CAM), but
        //  to change the settings you need to start the external GUI process almost from scratch - hence this function.
        //
        // It would have been nicer to have this all internal to the GUI as events...
        //

        public static bool ServerIsUseable(ApplicationInfo applicationInfo, ConnectionFailureInfo serverInfo, ConnectionProgress connectionProgress, out ClientAccessModule camIfSuccessful)
        {
            // Builds a fresh module and tries one server with it. On success the connected module
            // passes to the caller through camIfSuccessful; on failure it is disposed and the out
            // value is null.
            const string METHOD = "ClientAccessModule::ServerIsUseable";
            Logger.MethodStart(METHOD, applicationInfo, serverInfo, connectionProgress);

            bool result = false;
            try
            {
                camIfSuccessful = null;

                // The progress window is shown before the wait cursor and the connect attempt, and
                // this method never hides it again.
                connectionProgress.Show(true);
                using (new WaitCursor())
                {
                    camIfSuccessful = new ClientAccessModule();

                    bool userCancelled = false;
                    if (camIfSuccessful.ConnectToRemoteMachine(applicationInfo, serverInfo,
                        connectionProgress, null, out userCancelled))
                    {
                        result = true;
                        return result;
                    }
                    camIfSuccessful.Dispose();
                    camIfSuccessful = null;
                }

                return result;
            }
            finally
            {
                Logger.MethodEnd(METHOD, result);
            }
        }


        /// <summary>
        /// Tries candidates in list order and stops at the first usable one. With three candidates
        /// where the second works, progress goes TryServer(3,0), TryServer(3,1), then
        /// TryServer(3,3) to mark the search done. The result is true only when a server was
        /// chosen.
        /// </summary>
        public static bool FindFirstUsableServer(ApplicationInfo applicationInfo, List<ConnectionFailureInfo> listOfPossibleServerLocations,
        ConnectionProgress connectionProgress, out ServerInfo chosenServer, out ClientAccessModule camIfSuccessful)
        {
            camIfSuccessful = null;
            chosenServer = null;

            using (new WaitCursor())
            {
                ushort currentServer = 0;
                foreach (ConnectionFailureInfo connectionInfo in listOfPossibleServerLocations)
                {
                    connectionProgress.TryServer((ushort)listOfPossibleServerLocations.Count, currentServer);
                    // Each failed attempt resets camIfSuccessful to null, so only the successful
                    // module is left in it.
                    if (ServerIsUseable(applicationInfo, connectionInfo, connectionProgress, out camIfSuccessful))
                    {
                        chosenServer = connectionInfo.Server;
                        break;
                    }
                    ++currentServer;
                }
                connectionProgress.TryServer((ushort)(listOfPossibleServerLocations.Count), (ushort)(listOfPossibleServerLocations.Count));
            }

            return (chosenServer != null);
        }

        /// <summary>
        /// Disconnects and drops the provider, so later validity checks fail. The timer keeps
        /// ticking, but PingTheServer skips its work while the field is null.
        /// </summary>
        public void Disconnect()
        {
            const string METHOD = "ClientAccessModule::Disconnect";
            Logger.MethodStart(METHOD);

            if (myClientServicesProvider != null)
            {
                myClientServicesProvider.Disconnect();
            }
            myClientServicesProvider = null;
            Logger.MethodEnd(METHOD);
        }


        /// <summary>
        /// Looks up the ID at position sessionNumber in the cached service list. For a number out
        /// of range it shows an error and returns false with sessionID 0.
        /// </summary>
        private bool GetSessionIDFromSessionNumber(uint sessionNumber, out uint sessionID)
        {
            sessionID = 0;

            if (sessionNumber >= myServiceList.Count)
            {
                return ShowError(Expander.ExpandTokenisedString(TokenisedStrings.ERR_SERVICE_ID_UNKNOWN), null);
            }

            sessionID = myServiceList[(int)sessionNumber].ID;
            return true;
        }

        /// <summary>
        /// A non-null provider counts as valid; it is not asked whether it is still connected.
        /// Without one, a dialog appears unless BailOut was called, and the result is false either
        /// way since ShowError always returns false.
        /// </summary>
        private bool ServerConnectionIsValid()
        {
            const string METHOD = "ClientAccessModule::ServerConnectionIsValid";
            Logger.MethodStart(METHOD);
            bool bSuccess = false;
            try
            {
                if (myClientServicesProvider != null)
                {
                    bSuccess = true;
                    return true;
                }
                if (myBailingOut)
                {
                    return false;
                }
                bSuccess = ShowError(Expander.ExpandTokenisedString(TokenisedStrings.ERR_NO_SERVICE), null);
                return bSuccess;
            }
            finally
            {
                Logger.MethodEnd(METHOD, bSuccess);
            }
        }

        /// <summary>
        /// The count is cast to ushort, and the service list must already be loaded.
        /// </summary>
        public ushort ServiceCount
        {
            get { return (ushort)myServiceList.Count; }
        }

        /// <summary>
        /// Always returns false, so callers can write "return ShowError(...)" as their failure
        /// exit. The dialog offers only OK.
        /// </summary>
        private bool ShowError(string errorString, string serverNameOrNull)
        {
            DialogResult rslt;
            myErrorHandler.ShowError(errorString, errorString, Expander.ExpandTokenisedString(TokenisedStrings.CAP_SERVICE_REQUEST_ERROR),
                                     MessageBoxButtons.OK, MessageBoxIcon.Warning, serverNameOrNull, out rslt);
            return false;
        }

        /// <summary>
        /// True only when a dialog was shown and the user picked Yes. In console mode the message
        /// is printed and the answer is false.
        /// </summary>
        private bool ShowErrorAndUserWantsToRetry(string caption, string errorString, string serverNameOrNull)
        {
            DialogResult dialogResult;
            if (!myErrorHandler.ShowError(errorString + ".\r\n" + Expander.ExpandTokenisedString(TokenisedStrings.MSG_Q_TRY_AGAIN),
                                          errorString, Expander.ExpandTokenisedString(TokenisedStrings.CAP_SERVER_ADDRESS + caption),
                                          MessageBoxButtons.YesNo, MessageBoxIcon.Hand, serverNameOrNull, out dialogResult))
            {
                return false;
            }

            return (dialogResult == DialogResult.Yes);
        }


        /// <summary>
        /// With no progress dialog (outside Connect) this succeeds at once. Otherwise false from
        /// either progress call means progress reporting was stopped, and callers treat that as a
        /// cancel.
        /// </summary>
        private bool TaskProgress(string progressString)
        {
            const string METHOD = "ClientAccessModule::TaskProgress";
            Logger.MethodStart(METHOD, progressString);
            bool bSuccess = false;
            try
            {
                if (myConnectionProgress != null)
                {
                    if (!SetConnectionProgress(progressString))
                    {
                        return bSuccess;
                    }
                    if (!myConnectionProgress.UpdateTaskMessage(progressString))
                    {
                        return bSuccess;
                    }
                }
                bSuccess = true;
                return bSuccess;
            }
            finally
            {
                Logger.MethodEnd(METHOD, bSuccess);
            }
        }

        /// <summary>
        /// If TaskProgress fails, myServerAddress is set to null and true is returned, so Connect's
        /// loop goes on to its fallback branch instead of ending. Otherwise the locator's answer
        /// decides, and it sets myServerAddress and possibly an already connected module.
        /// </summary>
        private bool DetermineRemoteMachineName(ApplicationInfo applicationInfo,
                                                bool forceLocalHostConnection, bool useADS, ref bool callerFlagForADS, bool manage,
                                                ConnectionProgress connectionProgress,
                                                ServerInfo optionalServerInfo, string lastResult,
                                                out ClientAccessModule camIfSuccessful)
        {
            const string METHOD = "ClientAccessModule::DetermineRemoteMachineName";
            Logger.MethodStart(METHOD, applicationInfo, forceLocalHostConnection, useADS, callerFlagForADS, manage,
                               optionalServerInfo, lastResult);
            bool bSuccess = true;
            try
            {
                camIfSuccessful = null;
                if (!TaskProgress(Expander.ExpandTokenisedString(TokenisedStrings.MSG_DETERMINE_MACHINE_NAME)))
                {
                    myServerAddress = null;
                    return true;
                }

                ServerLocator locator = new ServerLocator();
                bSuccess = locator.GetServerAddress(applicationInfo, forceLocalHostConnection, useADS,
                            ref callerFlagForADS, manage, connectionProgress, optionalServerInfo, lastResult, out myServerAddress, out camIfSuccessful);
                return bSuccess;
            }
            finally
            {
                Logger.MethodEnd(METHOD, bSuccess);
            }
        }

        
        /// <summary>
        /// We spend too long trying to out why our domain logon didn't work (or why we didn't
        /// get an AD entry for the user). This gives the user something for the screen to
        /// (hopefully) help them resolve the problem
        /// </summary>
        /// <param name="error"> eg domain user but we are not running on a domained computer </param>
        public static string BadUserInfo(string error)
        {
            // A null or empty detail is replaced with a generic failure text before being
            // formatted into the user-not-in-directory message.
            if (string.IsNullOrEmpty(error))
                error = Expander.ExpandTokenisedString(TokenisedStrings.ERR_OPERATION_FAILED);
            return string.Format(Expander.ExpandTokenisedString(TokenisedStrings.USER_NOT_IN_AD), error);
        }

        /// <summary>
        /// Reuses the provider of an already connected test module when one is given. Otherwise it
        /// builds a new provider, looks up the current Active Directory user and waits up to
        /// CONN_WAIT_SECONDS for the connection. The outcome is also stored on
        /// serverAddress.ConnectionResult for the caller.
        /// </summary>
        private bool ConnectToRemoteMachine(ApplicationInfo applicationInfo, ConnectionFailureInfo serverAddress,
                            ConnectionProgress connectionProgress, ClientAccessModule testCAMOrNULL, out bool userCancelled)
        {
            const string METHOD = "ClientAccessModule::ConnectToRemoteMachine";
            Logger.MethodStart(METHOD, applicationInfo, serverAddress);
            bool bSuccess = true;
            userCancelled = false;
            try
            {
                if (!TaskProgress(Expander.ExpandTokenisedString(TokenisedStrings.MSG_CONNECT_TO_REMOTEMACHINE)))
                {
                    userCancelled = true;
                    bSuccess = false;
                    return false;
                }

                // After reuse this module and testCAMOrNULL hold the same provider object, so
                // calling Disconnect on either one disconnects both. myServerAddress is left as it
                // was on this path.
                if (testCAMOrNULL != null)
                {
                    myClientServicesProvider = testCAMOrNULL.CSProvider;
                    if ((myClientServicesProvider != null) && (myClientServicesProvider.Connected))
                    {
                        return true;
                    }
                    myClientServicesProvider = null;
                }

                myClientServicesProvider = new ClientServicesProvider(serverAddress.Server);

                myServerAddress = serverAddress.Server;
                // Stored so the spin callback, which gets only the remaining time, can reach the
                // right progress object.
                mySpinConnectionProgress = connectionProgress;

                if (connectionProgress.ConsoleMode)
                {
                    Console.WriteLine(Expander.ExpandTokenisedString(TokenisedStrings.CAP_SERVER_ADDRESS + myServerAddress.AddressAndPort()));
                }

                string userErrorString;
                LannoNex.General.ActiveDirectory.ADItem currentUser = LannoNex.General.ActiveDirectory.ADCoreProvider.ADItemForCurrentUser(out userErrorString);
                // Without a directory entry for the user no connection is attempted. The reason
                // goes into ConnectionResult, and userCancelled stays false.
                if (null == currentUser)
                {
                    serverAddress.ConnectionResult = new Result(BadUserInfo(userErrorString));
                    return false;
                }

                // The server sees the client as "UserPrincipalName (DomainName)" together with the
                // application title and version and the local machine name.
                CommsTimeOut client = new CommsTimeOut(myClientServicesProvider, 
                    string.Format("{0} ({1})", currentUser.UserPrincipalName, currentUser.DomainName),
                    applicationInfo.TitleAndVersion,
                    Environment.MachineName, new TimeSpan(TimeSpan.TicksPerSecond * CONN_WAIT_SECONDS));
                serverAddress.ConnectionResult = client.SpinOnConnectionAttempt(new CommsTimeOut.SpinConnectionProgress(SpinOnConnectionUpdate), out userCancelled);
                bSuccess = serverAddress.ConnectionResult.IsSuccessful;
                return bSuccess;
            }
            finally
            {
                Logger.MethodEnd(METHOD, bSuccess);
            }
        }

        /// <summary>
        /// Called during the wait with the time left. With 12 seconds left it reports a total of
        /// 300,000,000 ticks and 120,000,000 remaining. The progress bar's return value goes back
        /// to the caller, and with no progress object it is true.
        /// </summary>
        private bool SpinOnConnectionUpdate(TimeSpan remainder)
        {
            const string METHOD = "ClientAccessModule::SpinOnConnectionUpdate";
            Logger.MethodStart(METHOD, remainder);
            bool bSuccess = true;
            try
            {
                if (mySpinConnectionProgress != null)
                {
                    bSuccess = mySpinConnectionProgress.UpdateConnectionProgressBar(Expander.ExpandTokenisedString(TokenisedStrings.CAP_SERVER_ADDRESS + myServerAddress.Address),
                        (UInt64)(TimeSpan.TicksPerSecond * CONN_WAIT_SECONDS), (UInt64)remainder.Ticks);
                }
                return bSuccess;
            }
            finally
            {
                Logger.MethodEnd(METHOD, bSuccess);
            }
        }


        /// <summary>
        /// Maps a task message to its 1-based position in myTaskList; for example the service-list
        /// message gives Task(3). It throws when the text matches no entry, and also when it
        /// matches but myConnectionProgress is null; TaskProgress only calls it while that field is
        /// set.
        /// </summary>
        private bool SetConnectionProgress(string taskName)
        {
            for (ushort taskIdx = 0; taskIdx < myTaskList.Length; ++taskIdx)
            {
                if (myTaskList[taskIdx] == taskName)
                {
                    if (myConnectionProgress != null)
                    {
                        return myConnectionProgress.Task((ushort)(taskIdx + 1));
                    }
                }
            }

            throw new SystemException("Unknown task:" + taskName);
        }


        /// <summary>
        /// For FTCAPI no check is made. Otherwise each mandatory service whose ID has no session is
        /// named, giving a message such as 'A', 'B'. The result is false whenever any are missing,
        /// since ShowError returns false.
        /// </summary>
        bool AllMandatoryServicesWereOpened(CommandObjectType commandObjectType, List<ServiceSessionInformation> sessions)
        {
            if (commandObjectType == CommandObjectType.FTCAPI)      // can be loosened later.
            {
                return true;
            }

            List<ServiceInformation> serviceList;
            if (!GetServiceList(out serviceList))
            {
                return false;
            }

            string notFound = "";
            foreach (ServiceInformation service in serviceList)
            {
                if (service.Mandatory)
                {
                    bool foundSession = false;
                    foreach (ServiceSessionInformation session in sessions)
                    {
                        if (session.ID == service.ID)
                        {
                            foundSession = true;
                            break;
                        }
                    }
                    if (!foundSession)
                    {
                        if (notFound != "")
                        {
                            notFound += ", ";
                        }
                        notFound += "'" + service.Name + "'";
                    }
                }
            }
            if (notFound != "")
            {
                return ShowError(Expander.ExpandTokenisedString(TokenisedStrings.ERR_MISSING_MANDATORY_SERVICES + notFound + "."), null);
            }

            return true;
        }

        /// <summary>
        /// An EventArgs-style handler that does the same ping as the thread-pool callback.
        /// </summary>
        private void myTimer_Tick(object sender, EventArgs e)
        {
            PingTheServer();
        }

        /// <summary>
        /// The System.Threading.Timer callback, run on a thread-pool thread.
        /// </summary>
        private void KeepAlive(object state)
        {
            PingTheServer();
        }

        private void PingTheServer()
        {
            // Read once: Disconnect may clear the field on another thread while this tick runs.
            ClientServicesProvider provider = myClientServicesProvider;
            if (provider != null)
            {
                using (SystemTimerDisabler timerDisabler = new SystemTimerDisabler(myKeepAliveTimer, RENEWAL_RATE_NORMAL, RENEWAL_RATE_NORMAL))
                {
                    // Renewal is skipped when a command has run since the last tick; the flag is
                    // cleared afterwards, so a tick with no activity in between renews.
                    if (!provider.CommandActivityFlag)
                    {
                        if (!provider.Renew())
                        {
                            // After a failed renewal the timer is set to restart at the 30-second
                            // error rate instead of the normal two minutes.
                            timerDisabler.RestartInterval = RENEWAL_RATE_ERROR;
                        }
                    }
                }
                provider.CommandActivityFlag = false;
            }
        }

        /// <summary>
        /// Private, but ConnectToRemoteMachine reads it on another instance to take over that
        /// instance's provider.
        /// </summary>
        private ClientServicesProvider CSProvider
        {
            get { return myClientServicesProvider; }
        }

        /// <summary>
        /// False when there is no provider, otherwise whatever the provider reports.
        /// </summary>
        public bool Connected
        {
            get
            {
                if (myClientServicesProvider == null)
                    return false;
                return myClientServicesProvider.Connected;
            }
        }
        
        /// <summary>
        /// Reads straight from myServerAddress, so a server must already have been chosen; the same
        /// holds for Port.
        /// </summary>
        public string Address
        {
            get { return myServerAddress.Address; }
        }

        public UInt16 Port
        {
            get { return myServerAddress.Port; }
        }
        #region IDisposable Members

        /// <summary>
        /// Only the full cleanup from Dispose() disconnects; the finalizer path touches nothing.
        /// </summary>
        private void Dispose(bool fullCleanup)
        {
            if (fullCleanup)
                Disconnect();
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
