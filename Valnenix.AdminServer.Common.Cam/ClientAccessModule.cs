using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Windows.Forms;
using System.Threading;
using Valnenix.AdminServer.Common.Resources;
using Valnenix.AdminServer.Common.Tokeniser;
using Valnenix.Diagnostics;
using Valnenix.General;
using Valnenix.General.ActiveDirectory;
using Valnenix.General.RAII;
using Valnenix.PCAS.ServerInterface;

namespace Valnenix.AdminServer.Common.Cam
{
    /// <summary>
    /// Fixes the base class's second constructor argument to true.
    /// </summary>
    class ClientAccessModuleErrorHandler : ErrorHandler
    {
        public ClientAccessModuleErrorHandler(bool consoleMode) : base(consoleMode, true)
        {
        }
    }

    /// <summary>
    /// Holds at most one server connection and one set of open sessions, plus a timer that renews
    /// the server lease. Dispose disconnects, but the finalizer does not.
    /// </summary>
    public class ClientAccessModule : IDisposable
    {
        private ClientAccessModuleErrorHandler myErrorHandler;

        /* General states */
        private bool myBailingOut;
        /// <summary>
        /// Null means there is no connection. Every public service call checks it through
        /// ServerConnectionIsValid first.
        /// </summary>
        private ClientServicesProvider myClientServicesProvider;
        /// <summary>
        /// Created stopped (due time Infinite). Armed only after Connect fetches the service list,
        /// and stopped by BailOut.
        /// </summary>
        private System.Threading.Timer myKeepAliveTimer;
        /// <summary>
        /// Set by the locator and overwritten by ConnectToRemoteMachine. Address and Port need a
        /// connect attempt to have set it.
        /// </summary>
        private ServerInfo myServerAddress;

        // Convenience states 
        private bool myServicesAreOpen;

        /// <summary>
        /// Non-null only while Connect runs. TaskProgress treats null as "no progress UI".
        /// </summary>
        private ConnectionProgress myConnectionProgress;
        /// <summary>
        /// Kept for SpinOnConnectionUpdate, which runs as a callback and receives no progress
        /// object.
        /// </summary>
        private ConnectionProgress mySpinConnectionProgress;
        /// <summary>
        /// Null until Connect fetches the list. The methods that index it need it fetched first.
        /// </summary>
        private List<ServiceInformation> myServiceList;

        /* Constants */
        private const int RENEWAL_RATE_NORMAL = 120000; // Keep-alive timer rate - not allowing for Windows
        /// <summary>
        /// After a failed renewal, the next one comes after 30,000 ms, which is 30 seconds.
        /// </summary>
        private const int RENEWAL_RATE_ERROR = 30000; // Keep-alive timer rate - not allowing for Windows

        /// How long to wait for a response to a connection request. This is a constant, but one set by the app, as opposed to a TRP constant
        private uint CONN_WAIT_SECONDS = 30; // 30 seconds

        /// <summary>
        /// Order matters: SetConnectionProgress turns a string's position here into a 1-based task
        /// number, so determining the machine name is task 1, connecting is task 2 and the service
        /// list is task 3. The length, 3, also sizes the progress dialog in Connect.
        /// </summary>
        private string[] myTaskList =
            {Expander.ExpandTokenisedString(TokenisedStrings.MSG_DETERMINE_MACHINE_NAME),
             Expander.ExpandTokenisedString(TokenisedStrings.MSG_CONNECT_TO_REMOTEMACHINE),
             Expander.ExpandTokenisedString(TokenisedStrings.MSG_GET_SERVICELIST)
            };

        public ClientAccessModule()
        {
            const string METHOD_NAME = "ClientAccessModule::ClientAccessModule";
            Logger.MethodStart(METHOD_NAME);

            // Create the timer used to frequently renew the DLL's lease for these services on the server machine.
            myKeepAliveTimer = new System.Threading.Timer(new TimerCallback(KeepAlive), null, Timeout.Infinite, RENEWAL_RATE_NORMAL);

            myServicesAreOpen = false;
            myBailingOut = false;

            Logger.MethodEnd(METHOD_NAME);
        }

        // Called by the garbage collector when the object was not disposed
        ~ClientAccessModule()
        {
            // Passes false, so finalization never disconnects. Only Dispose() or Disconnect()
            // release the connection.
            Dispose(false);
        }

        /// <summary>
        /// Stops renewals and makes ServerConnectionIsValid fail silently during shutdown. It does
        /// not disconnect.
        /// </summary>
        public void BailOut() //called when MainForm is closing....
        {
            const string METHOD_NAME = "ClientAccessModule::BailOut";
            Logger.MethodStart(METHOD_NAME);

            try
            {
                myBailingOut = true; // Don't complain about "no connection" errors concerning open services etc.

                if (myKeepAliveTimer != null)
                    myKeepAliveTimer.Change(Timeout.Infinite, Timeout.Infinite);
            }
            finally
            {
                Logger.MethodEnd(METHOD_NAME);
            }
        }

        /// <summary>
        /// Loops through locating a server, connecting and fetching the service list. Returns true
        /// only once the list is fetched and the keep-alive timer is armed. Returns false when the
        /// user cancels or declines a prompt, after any failure in console mode, or when the
        /// locator gives up. callerFlagForADS may be changed by the locator, while useADS is the
        /// local copy.
        /// </summary>
        public bool Connect(ApplicationInfo applicationInfo, string progressAssemblyName, IntPtr parentControl, bool forceLocalHostConnection, bool manage, bool consoleMode, ServerInfo optionalServerInfo, ref bool callerFlagForADS)
        {
            const string METHOD_NAME = "ClientAccessModule::Connect";
            Logger.MethodStart(METHOD_NAME, applicationInfo, progressAssemblyName, parentControl, forceLocalHostConnection, manage, consoleMode, optionalServerInfo, callerFlagForADS);

            var toReturn = true;

            try
            {
                // Recreated on each Connect so consoleMode applies. ShowError uses this handler,
                // so Connect must run before any method that reports errors.
                myErrorHandler = new ClientAccessModuleErrorHandler(consoleMode);

                //  Local
                if (progressAssemblyName == null)
                    progressAssemblyName = "";

                // If callerflag is not set and the server is told to use ADS then set local copy to true. We have to leave the passed value alone.
                var useADS = callerFlagForADS;

                // Display a wait cursor while we communicate with the server
                using (new WaitCursor())
                {
                    using (myConnectionProgress = new ConnectionProgress(progressAssemblyName, parentControl, (ushort) myTaskList.Length, consoleMode))
                    {
                        ClientAccessModule camIfSuccessful;
                        // Carries the provider's last error message into the next locator pass. It
                        // is null on the first pass.
                        string lastResult = null;

                        // Will not be too happy if we do not return on success or an iterative failure that causes "no machine - do not try again"
                        while (DetermineRemoteMachineName(applicationInfo, forceLocalHostConnection, useADS, ref callerFlagForADS, manage, myConnectionProgress, optionalServerInfo, lastResult, out camIfSuccessful))
                        {
                            // Null when the progress update failed or the locator found no
                            // address. The connection attempt is then skipped and only the prompt
                            // below runs.
                            if (myServerAddress != null)
                            {
                                myConnectionProgress.Show(true);
                                var userCancelled = false;
                                // When the locator sets camIfSuccessful, its provider is reused
                                // instead of connecting again.
                                if (ConnectToRemoteMachine(applicationInfo, new ConnectionFailureInfo(myServerAddress), myConnectionProgress, camIfSuccessful, out userCancelled))
                                {
                                    // The provider gets this module's handler only after a
                                    // successful connect, so it reports errors in the same console
                                    // or dialog mode.
                                    myClientServicesProvider.SetErrorHandler(myErrorHandler);

                                    lastResult = myClientServicesProvider.ErrorMessage;

                                    // Do it
                                    if (TaskProgress(Expander.ExpandTokenisedString(TokenisedStrings.MSG_GET_SERVICELIST)))
                                        if (myClientServicesProvider.GetServiceList(!forceLocalHostConnection, out myServiceList))
                                        {
                                            // OK, everything has gone well - get out of the loop and return the valid MAS object
                                            myKeepAliveTimer.Change(RENEWAL_RATE_NORMAL, RENEWAL_RATE_NORMAL);
                                            return true;
                                        }

                                    // So was the list of services gettable? If so, then it has to be gotten from elsewhere
                                    if (myClientServicesProvider.HasAnError)
                                    {
                                        // Declining ends Connect with false. Accepting falls
                                        // through, and the loop locates a server again.
                                        if (!ShowErrorAndUserWantsToRetry(Expander.ExpandTokenisedString(TokenisedStrings.CAP_COMUNICATION_PROBLEM), myClientServicesProvider.ErrorMessage, myClientServicesProvider.MachineName))
                                        {
                                            toReturn = false; // We haven't got far enough to cause a retry loop
                                            return false;
                                        }
                                    }
                                }

                                // Set when progress failed inside ConnectToRemoteMachine or when
                                // the user cancelled during the connection wait.
                                if (userCancelled)
                                {
                                    toReturn = false; // We haven't got far enough to cause a retry loop
                                    return false;
                                }
                            }

                            // Hidden while the prompt below may be shown, and shown again before
                            // the next pass.
                            myConnectionProgress.Show(false);

                            //  Try the ADS if we failed to find an advert and we have not setup connection via ADS already
                            if (callerFlagForADS)
                                useADS = true;

                            // Ask if we should try managing if that has been the commandline request or we are trying ADS
                            if (useADS || optionalServerInfo != null)
                            {
                                // Default message when no address was found. It is replaced with
                                // the failed address when there is one.
                                var message = Expander.ExpandTokenisedString(TokenisedStrings.ERR_AUTO_NO_ADVERT);

                                if (myServerAddress != null)
                                    message = Expander.ExpandTokenisedString(TokenisedStrings.ERR_CONNECTION_FAILED + " '" + myServerAddress.AddressAndPort()) + "'.";

                                // Console mode cannot prompt, so any failure that reaches this
                                // point ends Connect.
                                if (consoleMode)
                                {
                                    Console.WriteLine(message);
                                    toReturn = false;
                                    return false;
                                }

                                DialogResult dialogResult;

                                // A failure to show the prompt is treated the same as the user
                                // answering No.
                                if (!myErrorHandler.ShowError(
                                    // Old MessageBox signature just to have a distinct title should we choose to reuse with popup
                                    message + "\r\n" + Expander.ExpandTokenisedString(TokenisedStrings.MSG_Q_MANAGE),
                                    message,
                                    Expander.ExpandTokenisedString(TokenisedStrings.CAP_AUTO_CONNECTION),
                                    MessageBoxButtons.YesNo,
                                    MessageBoxIcon.Error, myServerAddress != null ? myServerAddress.AddressAndPort() : null,
                                    out dialogResult))
                                {
                                    toReturn = false;
                                    return false;
                                }

                                if (dialogResult == DialogResult.No)
                                {
                                    toReturn = false;
                                    return false;
                                }

                                // Answering Yes switches the next locator pass to manage mode.
                                manage = true;
                            }

                            // An explicitly given server is tried only on the first pass. Later
                            // passes rely on the locator alone.
                            optionalServerInfo = null;

                            //  Restart the dialog.
                            myConnectionProgress.Show(true);
                        }
                    }
                }
                
                // Reached only when DetermineRemoteMachineName returns false.
                toReturn = false;

                return false;
            }
            finally
            {
                Logger.MethodEnd(METHOD_NAME, toReturn);
            }
        }

        // Call this method to fetch the information of a service, given its index.
        public bool GetInformationForService(ushort serviceIndex, out ServiceInformation serviceInformation)
        {
            // Always assigned. On a bad index it is a fresh instance and false is returned after
            // the error is shown.
            serviceInformation = new ServiceInformation();

            // Requires the service list to have been fetched.
            if (serviceIndex < myServiceList.Count)
            {
                serviceInformation = myServiceList[serviceIndex];
                return true;
            }

            return ShowError(Expander.ExpandTokenisedString(TokenisedStrings.ERR_INVALID_SERVICE_INDEX), null);
        }

        // Call this method to close all open services
        public bool CloseServices()
        {
            const string METHOD_NAME = "ClientAccessModule::CloseServices";
            Logger.MethodStart(METHOD_NAME);

            var result = false;

            try
            {
                if (!ServerConnectionIsValid())
                    return false;

                if (!myClientServicesProvider.CloseServiceSessions())
                    // Return here - this is *not* like the other Client-Services methods, which return false if a service is not opened or does not exist. 
                    // It means that the DLL really has a problem!
                    return false;

                // Cleared only after the provider confirms the close. A failed close leaves
                // WeHaveOpenServices true, which blocks any further open.
                myServicesAreOpen = false;

                result = true;

                return true;
            }
            finally
            {
                Logger.MethodEnd(METHOD_NAME, result);
            }
        }


        // Call this method to get the list of services from the server machine.
        public bool GetServiceList(out List<ServiceInformation> serviceList)
        {
            serviceList = null;

            if (!ServerConnectionIsValid())
                return false;

            if (myServiceList == null)
                return ShowError(Expander.ExpandTokenisedString(TokenisedStrings.ERR_CONNECT_NO_SERVICE), null);

            // Returns a copy, so changes the caller makes do not touch the cached list.
            serviceList = new List<ServiceInformation>(myServiceList);

            return true;
        }

        // Call this method to open one or more services
        public bool OpenServices(List<ServiceInformation> servicesToOpen, CommandObjectType commandObjectType, out List<ServiceSessionInformation> sessions)
        {
            sessions = new List<ServiceSessionInformation>();
            if (!ServerConnectionIsValid())
                return false;

            if (myServiceList == null)
                return ShowError(Expander.ExpandTokenisedString(TokenisedStrings.ERR_CONNECT_NO_SERVICE), null);

            if (WeHaveOpenServices()) // Can have only one set of services open at a time
                return ShowError(Expander.ExpandTokenisedString(TokenisedStrings.ERR_MUSTCLOSE_BEFOREOPENING), null);

            var serviceIDs = new List<uint>();

            foreach (ServiceInformation service in servicesToOpen)
            {
                serviceIDs.Add(service.ID);
                // Session numbers are positions in servicesToOpen, so three services get session
                // numbers 0, 1 and 2.
                sessions.Add(new ServiceSessionInformation(service.ID, (uint)sessions.Count, commandObjectType));
            }

            if (!myClientServicesProvider.OpenServiceSessions(serviceIDs, commandObjectType))
                return ShowError(myClientServicesProvider.ErrorMessage, myClientServicesProvider.MachineName);

            // If a mandatory service is missing, everything just opened is closed and sessions is
            // emptied, so the caller sees no sessions.
            if (!AllMandatoryServicesWereOpened(commandObjectType, sessions))
            {
                // Runs before myServicesAreOpen is set, so the flag stays false.
                CloseServices();
                sessions.Clear();
                return false;
            }

            myServicesAreOpen = true;

            return true;
        }


        // Call this method to open a service by name.
        public bool OpenServiceByServiceName(string serviceName, CommandObjectType commandObjectType, out uint sessionNumber)
        {
            return OpenServiceByServiceName(serviceName, commandObjectType, true, out sessionNumber);
        }

        // Call this method to open a service by name.
        public bool OpenServiceByServiceName(string serviceName, CommandObjectType commandObjectType, bool showErrorIfNotKnown, out uint sessionNumber)
        {
            // UInt32.MaxValue marks "no session" whenever false is returned.
            sessionNumber = UInt32.MaxValue;

            if (!ServerConnectionIsValid())
                return false;

            if (myServiceList == null)
                return ShowError(Expander.ExpandTokenisedString(TokenisedStrings.ERR_CONNECT_NO_SERVICE), null);

            if (WeHaveOpenServices())
                return ShowError(Expander.ExpandTokenisedString(TokenisedStrings.ERR_MUSTCLOSE_BEFOREOPENING), null);

            foreach (ServiceInformation service in myServiceList)
            {
                // The first exact, case-sensitive match wins, and any later duplicates are
                // ignored.
                if (service.Name == serviceName)
                {
                    var serviceIDs = new List<uint>();
                    serviceIDs.Add(service.ID);
                    if (myClientServicesProvider.OpenServiceSessions(serviceIDs, commandObjectType))
                    {
                        var sessions = new List<ServiceSessionInformation>();
                        sessions.Add(new ServiceSessionInformation(service.ID, 0, commandObjectType));
                        // A single service opened by name is always session number 0.
                        sessionNumber = 0;
                        myServicesAreOpen = true;
                        return true;
                    }

                    // showErrorIfNotKnown also silences open failures, not just the unknown-name
                    // case.
                    if (!showErrorIfNotKnown)
                        return false;

                    return ShowError(myClientServicesProvider.ErrorMessage, myClientServicesProvider.MachineName);
                }
            }

            if (!showErrorIfNotKnown)
                return false;

            return ShowError(Expander.ExpandTokenisedString(TokenisedStrings.ERR_SERVICE_NAME_UNKNOWN + serviceName + "'."), myClientServicesProvider.MachineName);
        }

        // Let callers know if it is OK to execute commands
        public bool IsOkayToExecuteCommand()
        {
            // Checks only that Connect got as far as the service list, not that the provider is
            // still connected.
            return ((myClientServicesProvider != null) && (myServiceList != null));
        }

        // Let callers know if there are any services open
        public bool WeHaveOpenServices()
        {
            return myServicesAreOpen;
        }

        // Call this method to do a service command
        public bool DoServiceCommand(uint sessionNumber, uint serviceCommandID, object commandParameters, out object commandResults)
        {
            commandResults = null;
            if (!ServerConnectionIsValid())
                return false;

            uint sessionID;
            // Both steps must succeed. The lookup shows its own error, but a failed command shows
            // nothing here.
            if (GetSessionIDFromSessionNumber(sessionNumber, out sessionID) && myClientServicesProvider.DoServiceCommand(sessionNumber, serviceCommandID, commandParameters, out commandResults))
                return true;

            return false;
        }

        // Contact the remote machine and establish whether there is a running server. If there is, then returns true and out parameter is useful. Else returns false and ignores out parameter
        public static bool ServerIsUseable(ApplicationInfo applicationInfo, ConnectionFailureInfo serverInfo, ConnectionProgress connectionProgress, out ClientAccessModule camIfSuccessful)
        {
            const string METHOD_NAME = "ClientAccessModule::ServerIsUseable";
            Logger.MethodStart(METHOD_NAME, applicationInfo, serverInfo, connectionProgress);
            var returnValue = false;

            try
            {
                camIfSuccessful = null;

                connectionProgress.Show(true);

                using (new WaitCursor())
                {
                    // The new module's myConnectionProgress is null, so its TaskProgress calls
                    // succeed without touching the dialog. Only the spin callback updates the
                    // progress object passed in.
                    camIfSuccessful = new ClientAccessModule();
                    var userCancelled = false;
                    if (camIfSuccessful.ConnectToRemoteMachine(applicationInfo, serverInfo, connectionProgress, null, out userCancelled))
                    {
                        returnValue = true; // One success
                        // NOTE AN EARLY RETURN
                        return returnValue;
                    }

                    camIfSuccessful.Dispose();
                    camIfSuccessful = null;
                }
                // Still failures
                return returnValue;
            }
            finally
            {
                Logger.MethodEnd(METHOD_NAME, returnValue);
            }
        }

        // Given a list of possible server locations, use them to establish if there is a site method set up & running
        // listOfPossibleServerLocations -> a list of strings of possible locations of remote addresses (could be an IPv4 address, an IPv6 address or a machine-name)
        // chosenServer -> 'out' parameter : if return value is true, then this contains the successful address
        // camIfSuccessful -> 'out' parameter : if return value is true, then this is the object that connected to the successful address.It is expensive to do a connect,
        // think a long time, then do a disconnect and try to connect again
        //
        // Note that the ClientAccessModule object that is returned will have already called ConnectToRemoteMachine - it is just the ServicesProvider that hasn't connected
        public static bool FindFirstUsableServer(ApplicationInfo applicationInfo, List<ConnectionFailureInfo> listOfPossibleServerLocations, ConnectionProgress connectionProgress, out ServerInfo chosenServer, out ClientAccessModule camIfSuccessful)
        {
            camIfSuccessful = null;
            chosenServer = null;

            using (new WaitCursor())
            {
                // Progress reports the number of servers tried against the total. With 4
                // candidates, that is 0/4, 1/4 and so on, then a final 4/4 wherever the loop
                // stopped.
                ushort index = 0;
                // An empty list makes no attempt and returns false. The ushort casts need fewer
                // than 65,536 candidates.
                foreach (ConnectionFailureInfo server in listOfPossibleServerLocations)
                {
                    //  Step the progress.
                    connectionProgress.TryServer((ushort) listOfPossibleServerLocations.Count, index);

                    if (ServerIsUseable(applicationInfo, server, connectionProgress, out camIfSuccessful))
                    {
                        // Each failed ServerIsUseable resets camIfSuccessful to null, so it is
                        // non-null only after a success.
                        chosenServer = server.Server;
                        break;
                    }
                    index++;
                }

                // Finish the progress.
                connectionProgress.TryServer((ushort) listOfPossibleServerLocations.Count,
                                             (ushort) listOfPossibleServerLocations.Count);
            }
            // Success depends only on chosenServer, which is set only on break.
            return chosenServer != null;
        }


        // Call this method to close all the services and disconnect from the server.
        public void Disconnect()
        {
            const string METHOD_NAME = "ClientAccessModule::Disconnect";
            Logger.MethodStart(METHOD_NAME);

            if (myClientServicesProvider != null)
                myClientServicesProvider.Disconnect();

            // The timer is not stopped here. PingTheServer does nothing while the provider is
            // null, and ServerConnectionIsValid fails.
            myClientServicesProvider = null;
            Logger.MethodEnd(METHOD_NAME);
        }

        // Convert a session number into the associated session ID
        private bool GetSessionIDFromSessionNumber(uint sessionNumber, out uint sessionID)
        {
            sessionID = 0;

            if (sessionNumber >= myServiceList.Count)
                return ShowError(Expander.ExpandTokenisedString(TokenisedStrings.ERR_SERVICE_ID_UNKNOWN), null);

            sessionID = myServiceList[(int) sessionNumber].ID;
            return true;
        }

        // True if the 'myClientServicesProvider' field is valid or shows an error and returns false if it isn't
        private bool ServerConnectionIsValid()
        {
            const string METHOD_NAME = "ClientAccessModule::ServerConnectionIsValid";
            Logger.MethodStart(METHOD_NAME);
            var returnValue = false;

            try
            {
                if (myClientServicesProvider != null)
                {
                    returnValue = true;
                    return true;
                }

                // While bailing out, a missing connection returns false without showing an error.
                if (myBailingOut)
                    return false;

                returnValue = ShowError(Expander.ExpandTokenisedString(TokenisedStrings.ERR_NO_SERVICE), null);
                return returnValue;
            }
            finally
            {
                Logger.MethodEnd(METHOD_NAME, returnValue);
            }
        }

        // Method to show string error. It has a 'bool' return since it is performed within 'return' statements making the code economically neater...
        private bool ShowError(string errorString, string serverNameOrNull)
        {
            // Always returns false, so callers can write "return ShowError(...)".
            DialogResult result;
            myErrorHandler.ShowError(errorString, errorString, Expander.ExpandTokenisedString(TokenisedStrings.CAP_SERVICE_REQUEST_ERROR), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, serverNameOrNull, out result);

            return false;
        }

        // Method to show string error with a retry option. See 'ShowError' above for comments
        private bool ShowErrorAndUserWantsToRetry(string caption, string errorString, string serverNameOrNull)
        {
            DialogResult dialogResult;
            // If the dialog cannot be shown, that counts as declining the retry.
            if (!myErrorHandler.ShowError(errorString + ".\r\n" + Expander.ExpandTokenisedString(TokenisedStrings.MSG_Q_TRY_AGAIN), errorString, Expander.ExpandTokenisedString(TokenisedStrings.CAP_SERVER_ADDRESS + caption), MessageBoxButtons.YesNo, MessageBoxIcon.Error, serverNameOrNull, out dialogResult))
                return false;

            return (dialogResult == DialogResult.Yes);
        }

        // Updates the connection progress object and if the updates are successful returns true, else returns false
        // If the connection progress object is null, then returns - you guessed it - true
        private bool TaskProgress(string progressString)
        {
            const string METHOD_NAME = "ClientAccessModule::TaskProgress";
            Logger.MethodStart(METHOD_NAME, progressString);
            var returnValue = false;

            try
            {
                // A null object means the AdminServer Utility is being used
                if (myConnectionProgress != null)
                {
                    // Order is critical here, SetConnectionProgress will throw a system exception if the arguemnt isn't found
                    if (!SetConnectionProgress(progressString))
                        return returnValue;

                    if (!myConnectionProgress.UpdateTaskMessage(progressString))
                        return returnValue;
                }

                returnValue = true;
                return returnValue;
            }
            finally
            {
                Logger.MethodEnd(METHOD_NAME, returnValue);
            }
        }

        // Determines the server address to connect to, using the server locator
        private bool DetermineRemoteMachineName(ApplicationInfo applicationInfo, bool forceLocalHostConnection, bool useADS, ref bool callerFlagForADS, bool manage, ConnectionProgress connectionProgress, ServerInfo optionalServerInfo, string lastResult, out ClientAccessModule camIfSuccessful)
        {
            const string METHOD_NAME = "ClientAccessModule::DetermineRemoteMachineName";
            Logger.MethodStart(METHOD_NAME, applicationInfo, forceLocalHostConnection, useADS, callerFlagForADS, manage, optionalServerInfo, lastResult);

            var returnValue = true;
            try
            {
                camIfSuccessful = null;
                // A failed progress update still returns true, with a null address. Connect then
                // skips the connection attempt and goes straight to the prompt rather than leaving
                // its loop.
                if (!TaskProgress(Expander.ExpandTokenisedString(TokenisedStrings.MSG_DETERMINE_MACHINE_NAME)))
                {
                    myServerAddress = null;
                    return true;
                }

                var serverLocator = new ServerLocator();
                // The locator's return value decides whether Connect keeps looping. False ends
                // Connect with false.
                returnValue = serverLocator.GetServerAddress(applicationInfo, forceLocalHostConnection, useADS, ref callerFlagForADS, manage, connectionProgress, optionalServerInfo, lastResult, out myServerAddress, out camIfSuccessful);

                return returnValue;
            }
            finally
            {
                Logger.MethodEnd(METHOD_NAME, returnValue);
            }
        }

        //  Format of information about user from ADCore does not need CAM but it is located in a class that uses CAM so this is an interim location.
        public static string BadUserInfo(string error)
        {
            // A null or empty error is replaced with the generic "operation failed" text.
            if (String.IsNullOrEmpty(error))
                error = Expander.ExpandTokenisedString(TokenisedStrings.ERR_OPERATION_FAILED);

            return String.Format(Expander.ExpandTokenisedString(TokenisedStrings.USER_NOT_IN_AD), error);
        }

        // Connect to 'remotemachine'. Returns true if the connection was successful and false otherwise; userCancelled is set if the user cancelled along the way
        private bool ConnectToRemoteMachine(ApplicationInfo applicationInfo, ConnectionFailureInfo serverAddress, ConnectionProgress connectionProgress, ClientAccessModule testCAMOrNULL, out bool userCancelled)
        {
            const string METHOD_NAME = "ClientAccessModule::ConnectToRemoteMachine";
            Logger.MethodStart(METHOD_NAME, applicationInfo, serverAddress);
            var returnValue = true;
            userCancelled = false;

            try
            {
                if (!TaskProgress(Expander.ExpandTokenisedString(TokenisedStrings.MSG_CONNECT_TO_REMOTEMACHINE)))
                {
                    // A failed progress update is reported as a user cancel, so Connect returns
                    // false without offering a retry.
                    userCancelled = true;
                    returnValue = false;
                    return false;
                }

                // If the TestCAM is not NULL then connect using the test provider object to save processing time. 
                if (testCAMOrNULL != null)
                {
                    // Reuses the provider the locator's probe already connected, so the same
                    // server is not connected to twice.
                    myClientServicesProvider = testCAMOrNULL.CSProvider;
                    if ((myClientServicesProvider != null) && (myClientServicesProvider.Connected))
                        return true;

                    myClientServicesProvider = null; // Was not connected after all!
                }

                myClientServicesProvider = new ClientServicesProvider(serverAddress.Server);
                myServerAddress = serverAddress.Server;

                // Creae a delegate function to get called every time the provider needs to update the GUI. This should be replaced with a more generic updater mechanism
                mySpinConnectionProgress = connectionProgress;

                if (connectionProgress.ConsoleMode)
                    Console.WriteLine(Expander.ExpandTokenisedString(TokenisedStrings.CAP_SERVER_ADDRESS + myServerAddress.AddressAndPort()));

                string error;
                // The sign-in identity is the current directory user. Without it no connection
                // attempt is made, and the reason is stored on serverAddress.
                ADItem adItem = ADCoreProvider.ADItemForCurrentUser(out error);

                if (null == adItem)
                {
                    serverAddress.ConnectionResult = new Result(BadUserInfo(error));

                    // Bale out quickly
                    return false;
                }

                // Spin on the connection attempt until it completes, times out or the user cancels
                var timeOut = new CommsTimeOut(myClientServicesProvider, string.Format("{0} ({1})", adItem.UserPrincipalName, adItem.DomainName), applicationInfo.TitleAndVersion, System.Environment.MachineName, new TimeSpan(TimeSpan.TicksPerSecond * CONN_WAIT_SECONDS));
                // The wait is 30 s, which is 30 × 10,000,000 = 300,000,000 ticks. The result is
                // stored on serverAddress so the caller can report why a server failed.
                serverAddress.ConnectionResult = timeOut.SpinOnConnectionAttempt(SpinOnConnectionUpdate, out userCancelled);

                returnValue = serverAddress.ConnectionResult.IsSuccessful;
                return returnValue;
            }
            finally
            {
                Logger.MethodEnd(METHOD_NAME, returnValue);
            }
        }

        //  Tell the UI what we are doing.
        private bool SpinOnConnectionUpdate(TimeSpan remainder)
        {
            const string METHOD_NAME = "ClientAccessModule::SpinOnConnectionUpdate";
            Logger.MethodStart(METHOD_NAME, remainder);
            var returnValue = true;

            try
            {
                // The total is given as 10,000,000 × 30 = 300,000,000 ticks, the same span as the
                // timeout, so remainder.Ticks is the part of that span still left.
                if (mySpinConnectionProgress != null)
                    returnValue = mySpinConnectionProgress.UpdateConnectionProgressBar(Expander.ExpandTokenisedString(TokenisedStrings.CAP_SERVER_ADDRESS + myServerAddress.Address), (ulong)(TimeSpan.TicksPerSecond * CONN_WAIT_SECONDS), (ulong) remainder.Ticks);

                return returnValue;
            }
            finally
            {
                Logger.MethodEnd(METHOD_NAME, returnValue);
            }
        }

        // Method to access the connection progress member from within this DLL
        private bool SetConnectionProgress(string taskName)
        {
            // Index 0, 1 or 2 in myTaskList is reported to the progress object as task 1, 2 or 3.
            for (ushort index = 0; index < myTaskList.Length; index++)
                if ((myTaskList[index] == taskName) && (myConnectionProgress != null))
                    return myConnectionProgress.Task((ushort) (index + 1)); // 0-based indices on the .NET side, 1-based on the C++ side

            // Throws rather than returning false, so every string passed to TaskProgress must be
            // expanded exactly as in myTaskList.
            throw new SystemException("Unknown task:" + taskName);
        }

        /// <summary>
        /// Skipped when commandObjectType is its default value. Otherwise one error lists every
        /// missing mandatory service, e.g. 'A', 'B'.
        /// </summary>
        private bool AllMandatoryServicesWereOpened(CommandObjectType commandObjectType, List<ServiceSessionInformation> sessions)
        {
            // Only applies to extraction jobs
            if (commandObjectType == default(CommandObjectType))
                return true;

            List<ServiceInformation> serviceList;
            if (!GetServiceList(out serviceList))
                return false;

            string missingMandatorys = "";
            foreach (var serviceInfo in serviceList)
            {
                if (serviceInfo.Mandatory)
                {
                    var found = false;
                    foreach (var sessionInfo in sessions)
                        if (sessionInfo.ID == serviceInfo.ID)
                        {
                            found = true;
                            break;
                        }

                    if (!found)
                    {
                        if (missingMandatorys != "")
                            missingMandatorys += ", ";
                        missingMandatorys += "'" + serviceInfo.Name + "'";
                    }
                }
            }

            // ShowError always returns false, so the result is false exactly when a mandatory
            // service is missing.
            return (missingMandatorys == "") || ShowError(Expander.ExpandTokenisedString(TokenisedStrings.ERR_MISSING_MANDATORY_SERVICES + missingMandatorys + "."), null); // Will return false and the message displayed or will return true to keep error handling looking nice...  
        }

        private void myTimer_Tick(object sender, EventArgs e)
        {
            // NOTE IO.NET TIMERS DO NOT CALL WINDOWS WHICH MEANS THIS TIMER IS MUCH WEAKER THAN THE REGULAR WINDOWS TIMERS. INCREASE THE RENEWAL_RATE ABOVE IF A PROBLEM WITH TIMEOUTS IS SUSPECTED
            PingTheServer();
        }

        //  Ping server - can ref state object for state information, but no need here.
        private void KeepAlive(object state)
        {
            PingTheServer();
        }

        //  Ping server and restart timer
        private void PingTheServer()
        {
            // Read once: Disconnect may clear the field on another thread while this tick runs.
            var provider = myClientServicesProvider;
            if (provider != null)
            {
                // Restarts at the normal 2-minute interval, which drops to the 30-second error
                // rate when a renewal fails.
                using (var reStartTimer = new SystemTimerDisabler(myKeepAliveTimer, RENEWAL_RATE_NORMAL, RENEWAL_RATE_NORMAL))
                {
                    // A tick that follows command activity skips the renewal.
                    if (!provider.CommandActivityFlag && !provider.Renew())
                        reStartTimer.RestartInterval = RENEWAL_RATE_ERROR;
                }
                // Cleared on every tick, so a renewal is skipped for at most one interval after
                // activity.
                provider.CommandActivityFlag = false;
            }
        }

        public ushort ServiceCount
        {
            // Requires the fetched service list, and truncates to ushort.
            get { return (ushort) myServiceList.Count; }
        }

        private ClientServicesProvider CSProvider
        {
            get { return myClientServicesProvider; }
        }

        public bool Connected
        {
            get
            {
                if (myClientServicesProvider == null)
                    return false;

                return myClientServicesProvider.Connected;
            }
        }

        public string Address
        {
            get { return myServerAddress.Address; }
        }

        public ushort Port
        {
            get { return myServerAddress.Port; }
        }

        /// <summary>
        /// Only the Dispose() path disconnects.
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
    }
}
