/*
 * Runs a server Connect under a time limit. The constructor starts a thread that calls
 * ClientServicesProvider.Connect and stores a Result. SpinOnConnectionAttempt runs on the caller's
 * thread, polling for that Result every 100 ms while it counts the time down and calls a progress
 * callback that can cancel. The two threads share myResult and the provider. The spinner ends the
 * connect thread with Thread.Abort and, on timeout or on cancel with a connection open,
 * disconnects and stores the matching error. It should be called once per instance, since the
 * countdown it uses up is not restored.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.Globalization;
using LannoNex.Diagnostics;
using LannoNex.PCAS.ServerInterface;
using LannoNex.AdminServer.Common.Tokeniser;


namespace LannoNex.AdminServer.Common.Cam
{
    //=====================================================================
     
    internal class CommsTimeOut
    {                                                           //*** Setup ***
        ClientServicesProvider myClientServicesProvider;

        string myUserName;
        string myApplication;
        string myMachineName;

        /// <summary>
        /// Time left; SpinOnConnectionAttempt counts it down.
        /// </summary>
        TimeSpan myTimeSpan;

        /// <summary>
        /// Null until the connect thread finishes or the spinner gives up; written from both
        /// threads.
        /// </summary>
        Result myResult;

        Thread myBlockingThread;

        // Construct an instance of CommsTimeOut
        public CommsTimeOut(ClientServicesProvider clientServicesProvider, string userName, string application, string machineName, TimeSpan timeSpan)
        {
            const string PROCEDURE = "CommsTimeOut::CommsTimeOut";
            // Only the seconds component of the span is logged, so a 90-second span logs as 30.
            Logger.MethodStart(PROCEDURE, machineName, userName, application, timeSpan.Seconds);

            myClientServicesProvider = clientServicesProvider;
            myUserName = userName;
            myApplication = application;
            myMachineName = machineName;

            myTimeSpan = timeSpan;

            // Spans under one second are raised to one second, so 500 ms becomes 1 s.
            if (myTimeSpan.Ticks < TimeSpan.TicksPerSecond)
            {
                myTimeSpan = new TimeSpan(TimeSpan.TicksPerSecond);
            }

            myResult = null;

            // The connect starts at once; time that passes before SpinOnConnectionAttempt is
            // called is not counted against the span.
            myBlockingThread = new Thread(new ThreadStart(BlockOnConnectionAttempt));
            myBlockingThread.Start();

            Logger.MethodEnd(PROCEDURE);
        }

        //-------------------------------------------------------------------------------------------
        public delegate bool SpinConnectionProgress(TimeSpan countDown);

        //
        // Return the result of the myBlockingThread completion result OR a 'timeout'
        // or an abort
        //

        //-------------------------------------------------------------------------------------------
        public Result SpinOnConnectionAttempt(SpinConnectionProgress progress, out bool userCanceled)
        {
            const string PROCEDURE = "CommsTimeOut::SpinOnConnectionAttempt";
            Logger.MethodStart(PROCEDURE);

            userCanceled = false;

            try
            {
                // Example: a 1 s span gives ten callbacks at 1000, 900 and so on down to 100 ms.
                // The loop stops when a result arrives, when the callback returns false, or when
                // 100 ms or less is left.
                while ((myResult == null) && (myTimeSpan > TimeSpan.Zero))
                {
                    // invoke progress bar
                    if (!progress(myTimeSpan))
                    {
                        userCanceled = true;
                        break;
                    }

                    Thread.Sleep(100);

                    System.TimeSpan timeSpanDecrement = new System.TimeSpan(System.TimeSpan.TicksPerMillisecond * 100);

                    if (myTimeSpan > timeSpanDecrement)
                    {
                        myTimeSpan = new TimeSpan(myTimeSpan.Ticks - timeSpanDecrement.Ticks);
                    }
                    else
                    {
                        break;
                    }
                }

                // Stops the connect thread whether or not it has finished. A result it had already
                // stored is kept; a connection it made without storing one is dropped, as the
                // timeout says.
                myBlockingThread.Abort();

                if (myResult == null)
                {
                    if (myClientServicesProvider.Connected)
                    {
                        myClientServicesProvider.Disconnect();
                    }
                    myResult = new Result(Expander.ExpandTokenisedString(TokenisedStrings.ERR_COMM_TIMEOUT)); // Connection timeout
                    myClientServicesProvider.ErrorMessage = myResult.GetErrorDescription();
                }

                // The callback is asked once more after the loop, with the time left. A false here
                // counts as a cancel even if the connect finished, and a live connection is then
                // dropped and the result replaced by the user-aborted error. Without a connection
                // the earlier result is kept.
                if (!progress(myTimeSpan))
                {
                    Logger.Write("User cancelled.", TraceLevel.Info);

                    userCanceled = true;

                    if (myClientServicesProvider.Connected)
                    {
                        // Needs immediate attention BEFORE anything else is done AND
                        // - if the connection had subsequently succeeded.
                        Logger.Write("User cancelled. Already connected. Forcing disconnect.", TraceLevel.Info);

                        myClientServicesProvider.Disconnect();

                        myResult = new Result(Expander.ExpandTokenisedString(TokenisedStrings.ERR_USER_ABORTED)); // User aborted
                        myClientServicesProvider.ErrorMessage = myResult.GetErrorDescription();
                    }
                }

                return myResult;
            }
            finally
            {
                Logger.MethodEnd(PROCEDURE, myResult);
            }
        }

        
        //-------------------------------------------------------------------------------------------
        private void BlockOnConnectionAttempt()
        {
            const string PROCEDURE = "CommsTimeOut::BlockOnConnectionAttempt";
            Logger.MethodStart(PROCEDURE);

            myClientServicesProvider.Connect(myUserName, myApplication, myMachineName);

            // Connect's return value is not used. Success is judged by an empty ErrorMessage,
            // which Connect clears at its start.
            if (string.IsNullOrEmpty(myClientServicesProvider.ErrorMessage))
            {
                Logger.Write("Connection suceeded.", TraceLevel.Info);
                myResult = Result.OK;
            }
            else
            {
                Logger.Write(string.Format(CultureInfo.InvariantCulture, "Connection failed: {0}", myClientServicesProvider.ErrorMessage), TraceLevel.Info);

                myResult = new Result(myClientServicesProvider.ErrorMessage);
            }

            Logger.MethodEnd(PROCEDURE);
        }

        //-------------------------------------------------------------------------------------------
    }
}
