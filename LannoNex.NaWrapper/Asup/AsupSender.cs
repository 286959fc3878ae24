/*
 * Sends one event log entry to a storage system through the NetApp Manage API and reports whether
 * the server accepted it. LogMessage first asks the injected INaServerInfo whether the server is
 * clustered. If it is, INaServerInfo picks a vserver before the ems-autosupport-log request is
 * built from AsupLogParams. Every failure inside the request path is logged through AsupLogFailed
 * and returned as false instead of propagating. This covers a status other than passed and any
 * exception.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using LannoNex.Diagnostics;
using LannoNex.NaWrapper.Interfaces;
using NetApp.Manage;

namespace LannoNex.NaWrapper.Asup
{
    public class AsupSender : IAsupSender
    {
        /// <summary>
        /// The NaServerInfo implementation may set this connection's Vserver during
        /// SetVirtualServer, so the choice stays on this shared instance.
        /// </summary>
        private readonly INaServer _server;
        private readonly INaServerInfo _naServerInfo;

        public AsupSender(INaServerInfo naServerInfo, INaServer naServer)
        {
            _naServerInfo = naServerInfo;
            _server = naServer;
        }

        /// <summary>
        /// Returns true only when the reply's status is "passed"; exceptions raised inside the try
        /// are caught, logged and turned into false.
        /// </summary>
        public bool LogMessage(AsupLogParams logParams)
        {
            Logger.MethodStart("AsupSender.LogMessage");

            bool messageLogged = false;

            try
            {
                // A clustered system gets a vserver chosen first; passing null asks for no
                // particular uuid, so the first vserver returned is used. IsClustered rethrows its
                // errors, and the catches below turn them into false.
                if (_naServerInfo.IsClustered(_server))
                {
                    SetVirtualServer(null);
                }

                var request = new NaElement("ems-autosupport-log");
                request.AddNewChild("computer-name", logParams.ComputerName);
                // Invariant culture keeps the number free of locale formatting, e.g. 1234 is sent
                // as "1234".
                request.AddNewChild("event-id", logParams.EventId.ToString(CultureInfo.InvariantCulture));
                request.AddNewChild("event-source", logParams.EventSource);
                request.AddNewChild("app-version", logParams.AppVersion);
                request.AddNewChild("category", logParams.Category);
                request.AddNewChild("event-description", logParams.EventDescription);
                // The enum goes out as its numeric value: LogLevel.Warning becomes "4".
                request.AddNewChild("log-level", ((int)logParams.LogLevel).ToString("D"));
                // bool.ToString yields "True" or "False"; lowering it sends "true" or "false".
                request.AddNewChild("auto-support", logParams.AutoSupport.ToString().ToLowerInvariant());

                NaElement response = _server.InvokeElem(request);
                string result = response.GetAttr("status");

                // The comparison ignores letter case, so "PASSED" also succeeds; any other status
                // counts as a failure without raising an exception.
                if (string.Compare(result, "passed", StringComparison.OrdinalIgnoreCase) != 0)
                {
                    AsupLogFailed(logParams.ComputerName, logParams.EventSource, logParams.AppVersion, logParams.EventId, logParams.EventDescription);
                }
                else
                {
                    messageLogged = true;
                }
            }
            catch (NaAuthException e)
            {
                Logger.Write("Authorization Failed: " + e.Message, TraceLevel.Error);
                AsupLogFailed(logParams.ComputerName, logParams.EventSource, logParams.AppVersion, logParams.EventId, logParams.EventDescription);
            }
            catch (NaApiFailedException e)
            {
                Logger.Write("API FAILED: " + e.Message, TraceLevel.Error);
                AsupLogFailed(logParams.ComputerName, logParams.EventSource, logParams.AppVersion, logParams.EventId, logParams.EventDescription);
            }
            catch (Exception e)
            {
                Logger.Write("Unexpected error: " + e.Message, TraceLevel.Error);
                AsupLogFailed(logParams.ComputerName, logParams.EventSource, logParams.AppVersion, logParams.EventId, logParams.EventDescription);
            }
            finally
            {
                Logger.MethodEnd("AsupSender.LogMessage");
            }

            return messageLogged;
        }

        private void SetVirtualServer(string vServerId)
        {
            _naServerInfo.SetVirtualServer(_server, vServerId);
        }

        /// <summary>
        /// Writes the identifying fields of the failed entry to the error log; being protected
        /// virtual, a subclass can replace this reporting.
        /// </summary>
        protected virtual void AsupLogFailed(string computerName, string eventSource, string appVersion, uint eventId, string eventDescription)
        {
            string error = string.Format("Failed to log asup message.\nComputer Name: {0}\nEvent Source: {1}\nApp Version: {2}\nEvent Id: {3}\nEvent Description: {4}", computerName, eventSource, appVersion, eventId, eventDescription);
            Logger.Write(error, TraceLevel.Error);
        }
    }
}
