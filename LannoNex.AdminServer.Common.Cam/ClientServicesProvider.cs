using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using LannoNex.PCAS.ServerInterface;
using LannoNex.Diagnostics;
using LannoNex.AdminServer.Common.Tokeniser;
using LannoNex.AdminServer.Brand.Common.ResBr;
using System.Web.UI;


namespace LannoNex.AdminServer.Common.Cam
{
    internal class ClientServicesProvider : IClientServicesProvider
    {
        const UInt16 COMMS_RETRY_COUNT = 60;

        /// <summary>
        /// Shows the invalid-session error and the try-again prompts in DoServiceCommand.
        /// </summary>
        private ClientAccessModuleErrorHandler myErrorHandler;

        /// <summary>
        /// An empty value means no error. Every failure path sets it, and ErrorMessage and
        /// HasAnError read it; CommsTimeOut treats an empty value after Connect as success.
        /// </summary>
        private string myErrorString;

        /// <summary>
        /// ServerConnectionIsValid sets this to true on every server call; only the constructor
        /// here sets it to false.
        /// </summary>
        public bool CommandActivityFlag;
        /// <summary>
        /// Null until Connect succeeds and null again after a successful Disconnect; a non-null
        /// value is what Connected and ServerConnectionIsValid treat as a live connection.
        /// </summary>
        private PCAS.ServerInterface.IServiceProvider myRemoteServiceProvider;

        string myServerURL;

        /// <summary>
        /// Sessions returned by the last OpenServiceSessions. DoServiceCommand uses its session
        /// number as an index into this list and sends that entry's SessionHandle.
        /// </summary>
        private List<ServiceSessionInformation> mySessionList;

        /// <summary>
        /// Static, so one channel serves the whole process however many providers are built.
        /// </summary>
        private static TcpChannel myTcpChannel;
        private string myServerMachineName;

        public ClientServicesProvider(ServerInfo serverInfo)
        {
            CommandActivityFlag = false;

            // Until Connect succeeds this holds address:port, which the retry prompts then show as
            // the server name.
            myServerMachineName = serverInfo.AddressAndPort();
            myServerURL = "tcp://" + serverInfo.AddressAndPort() + "/" + Expander.ExpandTokenisedString(ResourceObjects.IDS_BRAND_STR_WELLKNOWN);

            // Only the first instance creates and registers the channel, and later ones reuse it;
            // the true argument asks Remoting to secure the channel.
            if (myTcpChannel == null)
            {
                myTcpChannel = new TcpChannel();
                ChannelServices.RegisterChannel(myTcpChannel, true);
            }
        }

        /// <summary>
        /// Returns true only when both remote steps give non-null objects. Each failure path
        /// returns false with its own expanded error string, and an exception from either remote
        /// call is caught and reported as a connect exception rather than thrown.
        /// </summary>
        public bool Connect(string user, string application, string machineName)
        {
            const string PROCEDURE = "ClientServicesProvider::Connect";
            Logger.MethodStart(PROCEDURE, user, application, machineName);
            bool result = false;

            try
            {
                // Cleared first so that a success leaves ErrorMessage empty, which CommsTimeOut
                // reads as the sign of success.
                myErrorString = "";

                try
                {
                    //------------------------------------------------------
                    // Get a remote ConnectionProvider instance
                    // 
                    Logger.Write("Getting remoteConnectionProvider", TraceLevel.Info);

                    // Activator.GetObject only builds a proxy for the URL, so an unreachable
                    // server usually shows up as an exception at the first remote call below,
                    // which the catch turns into ERR_CONNECT_EXCEPTION.
                    IConnectionProvider remoteConnectionProvider = (IConnectionProvider)Activator.GetObject(typeof(IConnectionProvider), myServerURL);

                    if (remoteConnectionProvider == null)
                    {
                        Logger.Fail("Unable to get remoteConnectionProvider", false);

                        myErrorString = Expander.ExpandTokenisedString(TokenisedStrings.ERR_CONNECT_NO_SERVER);
                        return false;
                    }

                    //------------------------------------------------------
                    // Use the ConnectionProvider to get a ServiceProvider
                    // 
                    Logger.Write("Attempting to get a ConnectionProvider from Connect()", TraceLevel.Info);

                    // The service provider returned here is the object that all later calls on
                    // this instance go through.
                    myRemoteServiceProvider = remoteConnectionProvider.Connect(user, application, machineName);

                    if (myRemoteServiceProvider == null)
                    {
                        Logger.Fail("Failed to get a ConnectionProvider", false);

                        myErrorString = Expander.ExpandTokenisedString(TokenisedStrings.ERR_CONNECT_NO_SERVICE);
                        return false;
                    }

                    // From here on, the server's own machine name replaces the address:port set in
                    // the constructor.
                    myServerMachineName = myRemoteServiceProvider.MachineName;
                    Logger.Write(string.Format("ConnectionProvider obtained. Server is '{0}'", myServerMachineName), TraceLevel.Info);
                }
                catch (Exception exc)
                {
                    Logger.Write(string.Format("Exception '{0}'", exc.Message));
                    myErrorString = Expander.ExpandTokenisedString(TokenisedStrings.ERR_CONNECT_EXCEPTION);

                    return false;
                }
                // result only feeds the MethodEnd log in finally; every early return leaves it
                // false.
                result = true;
                return true;
            }
            finally
            {
                Logger.MethodEnd(PROCEDURE, result);
            }
        }

        //-------------------------------------------------------------------------------------------
        public Boolean Disconnect()
        {
            // Closes the sessions first and then tells the server. Returns false when not
            // connected or when the remote Disconnect throws; in that case myRemoteServiceProvider
            // stays set and Connected remains true.
            const string PROCEDURE = "ClientServiceProvider::Disconnect";
            Logger.MethodStart(PROCEDURE);
            bool result = false;

            try
            {
                if (!ServerConnectionIsValid()) // Quick exit
                {                               // if we're not connected
                    return false;
                }
                // Its return value is ignored, so a failure to close the sessions does not stop
                // the disconnect.
                CloseServiceSessions();
                try
                {
                    //------------------------------------------------------
                    // Tell the remote service that we are disconnecting
                    //
                    Logger.Write("Attempting to disconnect from server.");
                    // myRemoteServiceProvider is cleared afterwards, so ServerConnectionIsValid
                    // and Connected report false after a disconnect.
                    myRemoteServiceProvider.Disconnect();
                    myRemoteServiceProvider = null;
                    Logger.Write("Disconnected from server.");
                }
                catch (Exception exc)
                {
                    Logger.Write(string.Format("Failed to disconnect from server. '{0}'", exc.Message));

                    // could be resultant on the fact that the service went
                    // away during an abnormal termination
                    return false;
                }
                result = true;
                return true;
            }
            finally
            {
                Logger.MethodEnd(PROCEDURE, result);
            }
        }

        //-------------------------------------------------------------------------------------------
        public void SetErrorHandler(ClientAccessModuleErrorHandler errorHandler)
        {
            // Replaces any earlier handler. DoServiceCommand calls the handler without a null
            // check, so it must be set before commands are sent.
            myErrorHandler = errorHandler;
        }

        //-------------------------------------------------------------------------------------------
        public bool GetServiceList(bool availableOnly, out List<ServiceInformation> serviceInformation)
        {
            // The remote call returns a Pair whose First is the IResult and whose Second is the
            // service list. A failed result or an exception leaves the caller with the empty list
            // created below, never null.
            const string PROCEDURE = "ClientServiceProvider::GetServiceList";
            Logger.MethodStart(PROCEDURE, availableOnly);
            bool result = false;

            // Assigned before any exit so the out parameter is always set and the logging loop in
            // finally has a list to walk.
            serviceInformation = new List<ServiceInformation>();
            
            try
            {
                if (!ServerConnectionIsValid()) // Quick exit
                {                               // if we're not connected
                    return false;
                }
                try
                {
                    Pair servicePair = myRemoteServiceProvider.GetServiceList(availableOnly);
                    IResult results = (IResult)servicePair.First;

                    if (results.Failed)
                    {
                        // ServiceErrorString always returns false, so this sets the error text and
                        // the return value in one step.
                        result= ServiceErrorString(results.GetErrorDescription());
                        return result;
                    }
                    serviceInformation = (List<ServiceInformation>)servicePair.Second;
                }
                catch (Exception exc)
                {
                    Logger.Write(string.Format("Exception '{0}'", exc.Message));
                    myErrorString = Expander.ExpandTokenisedString(TokenisedStrings.ERR_COMM_EXCEPTION);
                    return false;
                }
                result = true;
                return true;
            }
            finally
            {
                // Logs the names even on failure, when the list is empty and nothing follows the
                // colon. Example: services A and B log as 'List of services:(A) (B) '.
                string serviceString = "";

                foreach (ServiceInformation service in serviceInformation)
                {
                    serviceString += string.Format("({0}) ", service.Name);
                }

                Logger.Write(string.Format("List of services:{0}", serviceString));
                Logger.MethodEnd(PROCEDURE, result);
            }
        }

        //-------------------------------------------------------------------------------------------
        public bool OpenServiceSessions(List<UInt32> serviceList, CommandObjectType commandObjectType)
        {
            // Unlike the other calls it has no method logging. Any exception is reported as a comm
            // exception, and a failed result leaves mySessionList as it was.
            if (!ServerConnectionIsValid()) // Quick exit
            {                               // if we're not connected
                return false;
            }
            try
            {
                Pair resultPair = myRemoteServiceProvider.OpenServiceSessions(serviceList, commandObjectType);
                IResult results = (IResult)resultPair.First;

                if (results.Failed)
                {
                    return ServiceErrorString(results.GetErrorDescription());
                }

                // Replaces the previous session list; session numbers given to DoServiceCommand
                // are positions in this new list.
                mySessionList = (List<ServiceSessionInformation>)resultPair.Second;
                
            }
            catch 
            {
                myErrorString = Expander.ExpandTokenisedString(TokenisedStrings.ERR_COMM_EXCEPTION);
                return false;
            }
            return true;
        }

        //-------------------------------------------------------------------------------------------
        public bool CloseServiceSessions()
        {
            // Runs from Disconnect as well as when called directly.
            const string PROCEDURE = "ClientServicesProvider::CloseServiceSessions";
            Logger.MethodStart(PROCEDURE);
            bool result = false;

            try
            {
                if (!ServerConnectionIsValid()) // Quick exit
                {                               // if we're not connected
                    return false;
                }
                try
                {
                    Logger.Write("Closing service sessions.");
                    // Called even when no sessions were opened, in which case mySessionList is
                    // still null.
                    myRemoteServiceProvider.CloseServiceSessions(mySessionList);
                    Logger.Write("Service sessions closed.");
                }
                catch (Exception exc)
                {
                    Logger.Write(string.Format("Failed to close service sessions. '{0}'", exc.Message));

                    // could be resultant on the fact that the service went
                    // away during an abnormal termination
                    return false;
                }
                // The list is cleared only after the server accepted the close. It is emptied, not
                // nulled, so DoServiceCommand afterwards rejects every session number because
                // Count is 0.
                if(mySessionList != null)
                {
                    mySessionList.Clear();
                }
                result = true;
                return true;
            }
            finally
            {
                Logger.MethodEnd(PROCEDURE, result);
            }
        }

        //-------------------------------------------------------------------------------------------
        public bool DoServiceCommand(UInt32 sessionNumber, UInt32 serviceCommand, object commandParameters, out object commandResults)
        {
            // Sends one command for a session and retries after timeouts or other exceptions for
            // as long as the user answers Yes to the error handler's prompt. A failed service
            // result stops at once, without a prompt.
            const string PROCEDURE = "ClientServiceProvider::DoServiceCommand";
            Logger.MethodStart(PROCEDURE, sessionNumber, serviceCommand, commandParameters);
            bool result = false;
            
            try
            {
                // Set before any return so the out parameter is assigned on every path, failures
                // included.
                commandResults = null;
                if (!ServerConnectionIsValid())
                {
                    return false;
                }

                // Before OpenServiceSessions has succeeded, mySessionList is null and no session
                // number is valid.
                if ((mySessionList == null) || (sessionNumber >= mySessionList.Count))
                {
                    // Example: with three open sessions, numbers 0 to 2 are valid and 3 is refused
                    // here. The same expanded text serves as both the error and the display
                    // string, and no machine name is passed.
                    myErrorHandler.ShowError(Expander.ExpandTokenisedString(TokenisedStrings.ERR_INVALID_SESSION_NUMBER),   // Error string
                        Expander.ExpandTokenisedString(TokenisedStrings.ERR_INVALID_SESSION_NUMBER),                        // Display string
                        Expander.ExpandTokenisedString(TokenisedStrings.CAP_COMUNICATION_PROBLEM),                          // Caption
                        MessageBoxButtons.OK,                                                                               // Button type
                        MessageBoxIcon.Error,                                                                               // Icon type
                        null,                                                                                               // Machine name
                        out DialogResult ignored);
                    return false;
                }

                // Counts the attempts for this command and is sent with each one, so the server
                // sees 0 on the first try and 1 after one retry. As a UInt16 it wraps to 0 after
                // 65535 under the default unchecked arithmetic.
                UInt16 requestCounter = 0;

                // Attempt to get a result for a reasonable time
                while (true)
                {
                    try
                    {
                        // The session number was checked against mySessionList above, so the cast
                        // and the index stay in range; the counter is incremented only after its
                        // current value is passed.
                        Pair resultPair = myRemoteServiceProvider.DoServiceCommand(mySessionList[(int)sessionNumber].SessionHandle,   // convert back
                                                                                   serviceCommand,
                                                                                   commandParameters,
                                                                                   requestCounter++);
                        Result results = (Result)resultPair.First;

                        if (results.Failed)
                        {
                            result = ServiceErrorString(results.GetErrorDescription());
                            return result;
                        }
                        // Only this path returns true; the command's output is handed back
                        // untouched as an object.
                        commandResults = resultPair.Second;
                        result = true;
                        return result;
                    }
                    catch (System.Runtime.Remoting.RemotingTimeoutException exc)
                    {
                        // A Remoting timeout gets its own message. The loop goes round again only
                        // if ShowError returns true and the answer is not No.
                        Logger.Write(string.Format("Exception '{0}'", exc.Message));

                        myErrorString = Expander.ExpandTokenisedString(TokenisedStrings.ERR_COMM_TIMEOUT);

                        if (!myErrorHandler.ShowError(myErrorString + Environment.NewLine
                                                                        + Expander.ExpandTokenisedString(TokenisedStrings.MSG_Q_TRY_AGAIN),     // Error string
                                                                        myErrorString,
                                                                        Expander.ExpandTokenisedString(TokenisedStrings.CAP_COMUNICATION_PROBLEM),    // Caption
                                                                        MessageBoxButtons.YesNo,
                                                                        MessageBoxIcon.Error,
                                                                        myServerMachineName,        // The server name
                                                                        out DialogResult response) || 
                                                                        (response == DialogResult.No))
                        {
                            // Couldn't send a message, the error handler isn't working,
                            // or the user has answered No.
                            break;
                        }
                    }
                    catch (Exception exc)
                    {
                        // Any other exception is handled the same way as a timeout, but with the
                        // comm exception text.
                        Logger.Write(string.Format("Exception '{0}'", exc.Message));

                        myErrorString = Expander.ExpandTokenisedString(TokenisedStrings.ERR_COMM_EXCEPTION);

                        if (!myErrorHandler.ShowError(myErrorString + Environment.NewLine
                                                                        + Expander.ExpandTokenisedString(TokenisedStrings.MSG_Q_TRY_AGAIN),     // Error string
                                                                        myErrorString,
                                                                        Expander.ExpandTokenisedString(TokenisedStrings.CAP_COMUNICATION_PROBLEM),    // Caption
                                                                        MessageBoxButtons.YesNo,
                                                                        MessageBoxIcon.Error,
                                                                        myServerMachineName,        // The server name
                                                                        out DialogResult response) ||
                                                                        (response == DialogResult.No))
                        {
                            // Couldn't send a message, the error handler isn't working,
                            // or the user has answered No.
                            break;
                        }
                    }
                }

                // Reached only after a break, with myErrorString still holding the timeout or
                // exception text.
                return false;
            }
            finally
            {
                Logger.MethodEnd(PROCEDURE, result);
            }
        }
        
        /// <summary>
        /// Passes a Renew call on to the server with no logging; any exception becomes a comm
        /// exception message and false.
        /// </summary>
        public bool Renew()
        {
            if (!ServerConnectionIsValid()) // Quick exit
            {                               // if we're not connected
                return false;
            }

            try
            {
                myRemoteServiceProvider.Renew();
            }
            catch
            {
                myErrorString = Expander.ExpandTokenisedString(TokenisedStrings.ERR_COMM_EXCEPTION);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Address:port before a successful Connect and the server's own machine name after it;
        /// Disconnect does not reset it.
        /// </summary>
        public string MachineName
        {
            get
            {
                return myServerMachineName;
            }
        }

        
        /// <summary>
        /// The setter lets CommsTimeOut store a timeout or abort message here. A null set from
        /// outside is returned as null, while HasAnError treats null and empty alike as no error.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                if (myErrorString == "")
                {
                    return "";
                }
                return myErrorString;
            }
            set
            {
                myErrorString = value;
            }
        }

        public bool HasAnError
        {
            get
            {
                return (myErrorString != null) && (myErrorString != "") ;
            }
        }

        /// <summary>
        /// True from a successful Connect until Disconnect, as ServerConnectionIsValid tests it.
        /// </summary>
        public bool Connected
        {
            get
            {
                return myRemoteServiceProvider != null;
            }
        }

        //—————————————————————————————————————————————————————————————————————
        // Miscellaneous helper functions

        //#########################################################################################
        private bool ServerConnectionIsValid()
        {
            // Runs at the start of each server call. It marks activity and clears the previous
            // error before testing the connection, so even a call that fails this test replaces
            // the old error with ERR_NO_SERVICE.
            const string PROCEDURE = "ClientServiceProvider::ServerConnectionIsValid";
            Logger.MethodStart(PROCEDURE);

            CommandActivityFlag = true; // Reset the lease management flag
            myErrorString = "";     // and clear the error string.

            if (myRemoteServiceProvider != null)
            {
                // Connection is valid
                Logger.MethodEnd(PROCEDURE, true);
                return true;
            }

            myErrorString = Expander.ExpandTokenisedString(TokenisedStrings.ERR_NO_SERVICE); // There is no connection with the server
            Logger.MethodEnd(PROCEDURE, false);
            return false;
        }

        //#########################################################################################
        private bool ServiceErrorString(string errorString)
        {
            // The service's description is appended to the token before expansion, so the whole
            // combined string goes through the expander. The method always returns false so that
            // callers can return its result directly.
            myErrorString = Expander.ExpandTokenisedString(TokenisedStrings.ERR_SERVICE_ERROR + errorString);
            Logger.Write(string.Format("ServiceErrorString '{0}'", myErrorString));

            return false;
        }

        //#########################################################################################
    }
}
