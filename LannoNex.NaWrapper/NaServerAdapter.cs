/*
 * Puts the NetApp NaServer behind INaServer by passing each call and the Vserver property straight
 * through to the wrapped instance, which NaServerFactory supplies.
 */
using LannoNex.NaWrapper.Interfaces;
using NetApp.Manage;

namespace LannoNex.NaWrapper
{
    public class NaServerAdapter : INaServer
    {
        private readonly NaServer _naServer;

        public NaServerAdapter(NaServer naServer)
        {
            _naServer = naServer;
        }

        public NaElement InvokeElem(NaElement element)
        {
            return _naServer.InvokeElem(element);
        }

        public string Vserver
        {
            get { return _naServer.Vserver; }
            set { _naServer.Vserver = value; }
        }
    }
}
