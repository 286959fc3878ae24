using System;
using System.Diagnostics;
using LannoNex.Diagnostics;
using LannoNex.NaWrapper.Interfaces;
using NetApp.Manage;

namespace LannoNex.NaWrapper
{
    /// <summary>
    /// The general facade class for the NaServer wrapper.
    /// </summary>
    public static class NaFacade
    {
        /// <summary>
        /// Server verification for an IP address.
        /// </summary>
        /// <param name="serverName">The IP of the server</param>
        /// <returns>True if a filer is detected, false otherwise</returns>
        public static bool DoNaCheck(string serverName)
        {
            // Detection relies on the appliance rejecting empty credentials: an authentication
            // error proves something answered the API.
            try
            {
                INaServerFactory serverFactory = new NaServerFactory();
                INaServer naServer = serverFactory.CreateServer(serverName, string.Empty, string.Empty);

                // An empty request name is enough, since authentication is checked before the
                // request is processed.
                var request = new NaElement("");
                naServer.InvokeElem(request);

                // Reaching here means the call was accepted without credentials; this throw sends
                // it to the general handler, which returns false.
                throw new InvalidOperationException("Unless we somehow got in without any credentials, we should never get here.");
            }
            catch (NaAuthException)
            {
                // Only an authentication failure means a filer was found; network or other errors
                // fall through to false.
                Logger.Write("Filer detected!", TraceLevel.Info);
                return true;
            }
            catch (Exception e)
            {
                string errorMessage = string.Format("Check failed: {0}", e.ToString());
                Logger.Write(errorMessage, TraceLevel.Error);
            }

            return false;
        }
    }
}
