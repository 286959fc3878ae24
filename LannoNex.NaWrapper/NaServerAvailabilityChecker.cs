/*
 * Builds a connection from an address and credentials and reports whether it answers a
 * system-get-version call. It uses a NaServerInfo created in the constructor, which logs errors
 * and turns them into false.
 */
using LannoNex.NaWrapper.Interfaces;

namespace LannoNex.NaWrapper
{
    public class NaServerAvailabilityChecker
    {
        private readonly INaServerInfo _serverInfo;

        public NaServerAvailabilityChecker()
        {
            _serverInfo = new NaServerInfo();
        }

        public bool CheckAvailability(string serverAddress, string username, string password)
        {
            INaServer server = new NaServerFactory().CreateServer(serverAddress, username, password);
            return _serverInfo.CheckServerAvailability(server);
        }
    }
}
