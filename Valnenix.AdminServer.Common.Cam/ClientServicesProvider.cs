using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Web.UI;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Channels;
using Valnenix.PCAS.ServerInterface;
using Valnenix.Diagnostics;
using Valnenix.AdminServer.Common.Tokeniser;



namespace Valnenix.AdminServer.Common.Cam
{
	internal class ClientServicesProvider : IClientServicesProvider
	{
        private const ushort COMMS_RETRY_COUNT = 60;

        /// <summary>
        /// Set through SetErrorHandler. DoServiceCommand uses it to show error dialogs and to ask
        /// whether to retry, so it must be set before a command can be rejected or fail.
        /// </summary>
        private ClientAccessModuleErrorHandler myErrorHandler;
        /// <summary>
        /// ServerConnectionIsValid clears it at the start of each checked call, and failure paths
        /// set it to an expanded message. HasAnError and ErrorMessage read it.
        /// </summary>
        private string myErrorString;
        /// <summary>
        /// The constructor sets it false, and ServerConnectionIsValid sets it true on every checked
        /// call. Because the field is public, a caller can reset it and later see whether any
        /// command was attempted since then.
        /// </summary>
        public bool CommandActivityFlag;

        /// <summary>
        /// Connect sets it, leaving it null if the server returns no provider, and a successful
        /// Disconnect nulls it. Connected and ServerConnectionIsValid treat non-null as connected.
        /// </summary>
        private PCAS.ServerInterface.IServiceProvider myRemoteServiceProvider;
        private string myServerURL;
        /// <summary>
        /// Null until OpenServiceSessions succeeds. Each successful open replaces it, and
        /// CloseServiceSessions empties it.
        /// </summary>
        private List<ServiceSessionInformation> mySessionList;

        // static to ensure a client app can only register one channel application-wide
        static private TcpChannel myTcpChannel;
        /// <summary>
        /// Holds the address and port until Connect succeeds, then the name the server reports.
        /// </summary>
        private string myServerMachineName;
        //-----------------------------------

        public ClientServicesProvider(ServerInfo serverInfo)
        {
            // Indicate we've not yet had command activity since
            // we last checked with the server
            CommandActivityFlag = false;

            // Until Connect succeeds, MachineName reports this address-and-port text rather than a
            // server name.
            myServerMachineName = serverInfo.AddressAndPort();
            // Connect passes this URL to Activator.GetObject, so the path part must match the name
            // under which the server exposes its connection provider.
            myServerURL = "tcp://"
                + serverInfo.AddressAndPort()
                + "/"
                + Expander.ExpandTokenisedString(Brand.Common.ResBr.ResourceObjects.IDS_BRAND_STR_WELLKNOWN);


            // Ensure a client app has only one channel registered
            if (myTcpChannel == null)
                {
                // A TcpChannel built with no port is a client-side channel. Registering a second
                // channel under the same default name would throw, so the static check lets only
                // the first instance register it.
                myTcpChannel = new TcpChannel();

                // Passing true asks Remoting to secure the channel, so the server's channel must
                // accept secured connections.
                ChannelServices.RegisterChannel(myTcpChannel, true);
                }
        }
        //--------------------------------------------------------------------------------
        // Provide the definitions of the methods defined in the IClientServicesProvider
        //--------------------------------------------------------------------------------
        #region IClientServicesProvider Members


        //--------------------------------------------------------------------------------
        public bool Connect(string user, string application, string machineName)
        {
            const string METHOD_NAME = "ClientServicesProvider::Connect";
            Logger.MethodStart(METHOD_NAME, new object[] {user, application, machineName});
            bool result = false;

            try
            {
                // Clears any earlier error so that a successful connect leaves HasAnError false.
                myErrorString = "";

                try
                {
                    Logger.Write("Getting remoteConnectionProvider", System.Diagnostics.TraceLevel.Info);

                    // Because we're a remote service, we don't 'connect' to the 'local' service object.
                    // We have to Activate it, relying on it being registered as a WellKnownServiceType
                    PCAS.ServerInterface.IConnectionProvider remoteConnectionProvider =
                        (PCAS.ServerInterface.IConnectionProvider)Activator.GetObject(typeof(PCAS.ServerInterface.IConnectionProvider), myServerURL);

                    // GetObject only builds a proxy and does not contact the server. An
                    // unreachable server therefore normally shows up as an exception from the
                    // Connect call below, not as null here.
                    if (remoteConnectionProvider == null)
                    {
                        Logger.Fail("Unable to get remoteConnectionProvider", false);

                        myErrorString = Expander.ExpandTokenisedString(TokenisedStrings.ERR_CONNECT_NO_SERVER);
                        return false;
                    }

                    // Use remote connection provider to obtain the remote 'service provider'
                    
                    Logger.Write("Attempting to get a ConnectionProvider from Connect()", System.Diagnostics.TraceLevel.Info);

                    // This is the first real round trip to the server. Every later remote call
                    // goes through the provider returned here.
                    myRemoteServiceProvider = remoteConnectionProvider.Connect(user, application, machineName);

                    if (myRemoteServiceProvider == null)
                    {
                        Logger.Fail("Failed to get a ConnectionProvider", false);

                        myErrorString = Expander.ExpandTokenisedString(TokenisedStrings.ERR_CONNECT_NO_SERVICE);
                        return false;
                    }

                    // From this point MachineName reports the name the server gives rather than
                    // the address and port.
                    myServerMachineName = myRemoteServiceProvider.MachineName;

                    Logger.Write("ConnectionProvider obtained. Server is '" + myServerMachineName + "'", System.Diagnostics.TraceLevel.Info);

                    
                }

                catch (Exception ex)
                {
                    // Any exception, including a remoting failure from an unreachable server,
                    // becomes a false return with the connect-exception message. The exception
                    // text only reaches the log.
                    Logger.Write("Exception '" + ex.Message + "'");

                    myErrorString = Expander.ExpandTokenisedString(TokenisedStrings.ERR_CONNECT_EXCEPTION);
                    return false;
                }

                result = true;
                return true;
            }
            finally
            {
                // result becomes true only on the success path, so the exit log records false for
                // every early return.
                Logger.MethodEnd(METHOD_NAME, result);
            }
        }

        //--------------------------------------------------------------------------------
        public bool Disconnect()
        {
            const string METHOD_NAME = "ClientServiceProvider::Disconnect";
            Logger.MethodStart(METHOD_NAME);
            bool result = false;

            try
            {
                // When there is no connection, this returns false and keeps the no-service message
                // set by ServerConnectionIsValid.
                if (!ServerConnectionIsValid())
                    return false;

                // Close the service sessions using the remote service object
                CloseServiceSessions();

                // Sessions are closed first, while the provider is still set, because
                // CloseServiceSessions needs it. The close result is ignored, so disconnecting
                // goes ahead even if closing failed.
                try
                {
                    Logger.Write("Attempting to disconnect from server.");

                    // Disconnect using the remote service object
                    myRemoteServiceProvider.Disconnect();
                    // The provider is cleared only after Disconnect returns. If Disconnect throws,
                    // the provider stays set and Connected still reports true.
                    myRemoteServiceProvider = null;

                    Logger.Write("Disconnected from server.");
                }

                catch (Exception ex)
                {
                    Logger.Write("Failed to disconnect from server. '" + ex.Message + "'");
                    return false;
                }

                result = true;
                return true;
            }
            finally
            {
                Logger.MethodEnd(METHOD_NAME, result);
            }
        }

        //--------------------------------------------------------------------------------
        public void SetErrorHandler(ClientAccessModuleErrorHandler errorHandler)
        {
            myErrorHandler = errorHandler;
        }

        //-------------------------------------------------------------------------------- 
        public bool GetServiceList(bool availableOnly, out List<ServiceInformation> serviceInformation)
        {
            const string METHOD_NAME = "ClientServiceProvider::GetServiceList";
            Logger.MethodStart(METHOD_NAME, new object[] {availableOnly});
            bool result = false;

            // Assigned before any check, so the out parameter and the loop in the finally block
            // always have a list, which stays empty on failure.
            serviceInformation = new List<ServiceInformation>();

            try {

                

                if (!ServerConnectionIsValid())
                    return false;

                

                // Use remote 'service object' provided by service to retrieve service list
                try
                {
                    // The server replies with a Pair: First is an IResult status, and Second is
                    // the List<ServiceInformation> when the call succeeds.
                    Pair resultPair = myRemoteServiceProvider.GetServiceList(availableOnly);
                    IResult results = (IResult)resultPair.First;

                    if (results.Failed)
                    {
                        // ServiceErrorString stores the server's description and always returns
                        // false, so result stays false.
                        result = ServiceErrorString(results.GetErrorDescription());
                        return result;
                    }

                    serviceInformation = (List<ServiceInformation>)resultPair.Second;
                }

                catch (Exception ex)
                {
                    Logger.Write("Exception '" + ex.Message + "'");

                    myErrorString = Expander.ExpandTokenisedString(TokenisedStrings.ERR_COMM_EXCEPTION);
                    return false;
                }

                result = true;
                return true;
            }
            finally
            {
                // Runs on every exit. Two services named A and B are logged as "(A) (B) ", and an
                // empty list logs nothing after the colon.
                string serviceString = "";
                foreach (ServiceInformation si in serviceInformation)
                {
                    serviceString += "(" + si.Name + ") ";
                }
                Logger.Write("List of services:" + serviceString);

                Logger.MethodEnd(METHOD_NAME, result);
            }
        }

        //--------------------------------------------------------------------------------
        public bool OpenServiceSessions(List<UInt32> serviceList, CommandObjectType commandObjectType)
        {
            if (!ServerConnectionIsValid())
                return false;

            // Use remote 'service provider' provided by service to open service sessions
            try
            {
                // Uses the same Pair convention as GetServiceList. On success, Second is the
                // session list, and positions in that list become the session numbers that
                // DoServiceCommand accepts.
                Pair resultPair = myRemoteServiceProvider.OpenServiceSessions(serviceList, commandObjectType);
                IResult results = (IResult)resultPair.First;

                if (results.Failed)
                    return ServiceErrorString(results.GetErrorDescription());

                // Replaces any earlier list, so session number 0 now refers to the first entry of
                // this list.
                mySessionList = (List<ServiceSessionInformation>)resultPair.Second;
            }

            catch (Exception)
            {
                myErrorString = Expander.ExpandTokenisedString(TokenisedStrings.ERR_COMM_EXCEPTION);
                return false;
            }

            return true;
        }

        //--------------------------------------------------------------------------------
        public bool CloseServiceSessions()
        {
            const string METHOD_NAME = "ClientServicesProvider::CloseServiceSessions";
            Logger.MethodStart(METHOD_NAME);
            bool result = false;

            try
                {
                if (!ServerConnectionIsValid())
                    return false;

                // mySessionList is passed to the server unchanged, which includes null if no
                // sessions were ever opened.
                try
                    {
                    Logger.Write("Closing service sessions.");

                    // Close the session with the remote service object
                    myRemoteServiceProvider.CloseServiceSessions(mySessionList);

                    Logger.Write("Service sessions closed.");
                    }
                
                catch(Exception ex)
                    {
                    Logger.Write("Failed to close service sessions. '" + ex.Message + "'");

                    return false;
                    }

                // Release the array
                if (mySessionList != null)
                    {
                    // Cleared only after the server call succeeds. Once emptied, the list makes
                    // every session number fail DoServiceCommand's range check until sessions are
                    // reopened.
                    mySessionList.Clear();
                    }

                
                result = true;
                return true;
                }
            finally
                {
                Logger.MethodEnd(METHOD_NAME, result);
                }
        }

        //--------------------------------------------------------------------------------
        public bool DoServiceCommand(
            UInt32 sessionNumber,
            UInt32 serviceCommand,
            object commandParameters,
            out object commandResults)
        {
            const string METHOD_NAME = "ClientServiceProvider::DoServiceCommand";
            Logger.MethodStart(METHOD_NAME, new object[] {sessionNumber, serviceCommand, commandParameters});
            bool result = false;

            try
            {
                // Set first so that every early return leaves the out parameter defined as null.
                commandResults = null;

                if (!ServerConnectionIsValid())
                    return false;

                // sessionNumber is an index into mySessionList. Until OpenServiceSessions has
                // succeeded the list is null and no session number is valid.
                if (mySessionList == null || sessionNumber >= mySessionList.Count)
                {
                    DialogResult dlgResult;

                    // The same expanded message fills both text arguments. The dialog result is
                    // ignored and the method returns false, and myErrorString stays cleared.
                    myErrorHandler.ShowError(
                        Expander.ExpandTokenisedString(TokenisedStrings.ERR_INVALID_SESSION_NUMBER),
                        Expander.ExpandTokenisedString(TokenisedStrings.ERR_INVALID_SESSION_NUMBER),
                        Expander.ExpandTokenisedString(TokenisedStrings.CAP_COMUNICATION_PROBLEM),
						MessageBoxButtons.OK,
						MessageBoxIcon.Error,
						null,
						out dlgResult);

                    return false;
                }

                //
                // Retry the command on failure for as long as the user asks to.
                // Each command sent to the server is tagged with a sequential counter
                //
                ushort requestCounter = 0;
                // Each pass sends the command once. A reply ends the loop whether it reports
                // success or failure. An exception ends it only when the user answers No or
                // ShowError returns false; otherwise the command is sent again.
                while (true)
                {
                    // Use remote 'service object' provided by service to carry out the command
                    try
                    {
                        // requestCounter++ sends the current value and then increments it, so the
                        // first attempt carries 0, the first retry 1, and so on. Being a ushort,
                        // it wraps to 0 after 65535.
                        Pair resultPair = myRemoteServiceProvider.DoServiceCommand(mySessionList[(int)sessionNumber].SessionHandle,
                                                                                serviceCommand,
                                                                                commandParameters,
                                                                                requestCounter++);
                        // Casts to the concrete Result type. Any other status type would throw
                        // InvalidCastException, and the general catch below would turn that into a
                        // retry prompt.
                        Result results = (Result)resultPair.First;

                        // A failure reported by the server is returned at once and never retried.
                        if (results.Failed)
                        {
                            result = ServiceErrorString(results.GetErrorDescription());
                            return result;
                        }

                        // Return the results object
                        commandResults = resultPair.Second;
                        result = true;
                        return true;
                    }

                    // catch the timeout exception
                    catch (System.Runtime.Remoting.RemotingTimeoutException ex)
                    {
                        // A timeout keeps the timeout message in myErrorString and shows it with a
                        // try-again question. Answering Yes loops back and resends the command
                        // with the next counter value.
                        Logger.Write("Exception '" + ex.Message + "'");

                        myErrorString = Expander.ExpandTokenisedString(TokenisedStrings.ERR_COMM_TIMEOUT);
                        DialogResult dlgResult;

                        // If ShowError returns false, the method gives up. If it returns true,
                        // dlgResult decides, and only No stops the retries.
                        if (myErrorHandler.ShowError(
							myErrorString + "\r\n" 
							+ Expander.ExpandTokenisedString(TokenisedStrings.MSG_Q_TRY_AGAIN),
							myErrorString,
							Expander.ExpandTokenisedString(TokenisedStrings.CAP_COMUNICATION_PROBLEM),
							MessageBoxButtons.YesNo,
							MessageBoxIcon.Error,
							myServerMachineName,
							out dlgResult))
						{
							if (dlgResult == DialogResult.No)
							{
								return false;
							}
						}
						else
						{
							return false;
						}

                    }
                    catch (System.Exception ex)
                    {
                        // Any other exception gets the same Yes/No retry prompt, but with the
                        // general communication message.
                        Logger.Write("Exception '" + ex.Message + "'");

                        myErrorString = Expander.ExpandTokenisedString(TokenisedStrings.ERR_COMM_EXCEPTION);
                        DialogResult dlgResult;

                        if (myErrorHandler.ShowError(
							myErrorString + "\r\n" 
							+ Expander.ExpandTokenisedString(TokenisedStrings.MSG_Q_TRY_AGAIN),
							myErrorString,
							Expander.ExpandTokenisedString(TokenisedStrings.CAP_COMUNICATION_PROBLEM),
							MessageBoxButtons.YesNo,
							MessageBoxIcon.Error,
							myServerMachineName,
							out dlgResult  
                        
                        ))
						{
							if (dlgResult == DialogResult.No)
							{
								return false;
							}
						}
						else
						{
							return false;
						}
                    }
                }
            }
            finally
            {
                Logger.MethodEnd(METHOD_NAME, result);
            }
        }
        //--------------------------------------------------------------------------------
        public bool Renew()
        {
            if (!ServerConnectionIsValid())
                return false;

            try
            {
                //
                // This should also reset the server time-out count
                //
                myRemoteServiceProvider.Renew();
            }
            catch
            {
                // The bare catch turns any failure into false with the general communication
                // message, and the provider stays set.
                myErrorString = Expander.ExpandTokenisedString(TokenisedStrings.ERR_COMM_EXCEPTION);
                return false;
            }
            return true;
        }
        #endregion

        //--------------------------------------------------------------------------------
        #region MyProperties

        public string MachineName
        {
            get 
            { 
                return myServerMachineName; 
            }
        }

        public string ErrorMessage
        {
            get 
            {
                if (myErrorString == "")
                    return "";
                else
                    return myErrorString;
            }
            // Callers may set or clear the message directly, but the next checked call clears it
            // again.
            set 
            {
                myErrorString = value;
            }
        }

        public bool HasAnError
        {
            get
            {
                // Both null and empty count as no error.
                return (myErrorString != null && myErrorString != "");
            }
        }

        public bool Connected
        {
            get
            {
                return myRemoteServiceProvider != null;
            }
        }
        #endregion
        //--------------------------------------------------------------------------------
        private bool ServerConnectionIsValid()
        {
            const string METHOD_NAME = "ClientServiceProvider::ServerConnectionIsValid";
            Logger.MethodStart(METHOD_NAME);

            // Every checked public call passes through here, so activity is recorded even when the
            // call then fails for lack of a connection.
            CommandActivityFlag = true;
            // Clearing here makes HasAnError reflect only the most recent checked call.
            myErrorString = "";

            if (myRemoteServiceProvider != null)
            {
                Logger.MethodEnd(METHOD_NAME, true);
                return true;
            }

            myErrorString = Expander.ExpandTokenisedString(TokenisedStrings.ERR_NO_SERVICE);
            Logger.MethodEnd(METHOD_NAME, false);

            return false;  // no service present
        }
        //--------------------------------------------------------------------------------
        private bool ServiceErrorString(string errorString)
        {
            // The server's description is appended to the token before expansion, so it also
            // passes through ExpandTokenisedString.
            myErrorString = Expander.ExpandTokenisedString(TokenisedStrings.ERR_SERVICE_ERROR + errorString);
            Logger.Write(string.Format("ServiceErrorString '{0}'", myErrorString));

            // Always returns false, so callers can return its result directly as their failure
            // value.
            return false;
        }
	}
}
