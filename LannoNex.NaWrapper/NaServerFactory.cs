/*
 * Creates NaServer connections that request API version 1.21 and log in with the given
 * administrator credentials. Each connection is returned wrapped in a NaServerAdapter.
 */
using LannoNex.NaWrapper.Interfaces;
using NetApp.Manage;

namespace LannoNex.NaWrapper
{
    public class NaServerFactory : INaServerFactory
    {
        private const int ApiMajorVersion = 1;
        private const int ApiMinorVersion = 21;

        public INaServer CreateServer(string serverAddress, string username, string password)
        {
            var server = new NaServer(serverAddress, ApiMajorVersion, ApiMinorVersion);
            server.SetAdminUser(username, password);

            return new NaServerAdapter(server);
        }
    }
}
