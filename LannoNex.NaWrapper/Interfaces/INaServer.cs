/*
 * Abstractions over a NetApp server connection and its creation, so callers can be given
 * substitutes.
 */
using NetApp.Manage;

namespace LannoNex.NaWrapper.Interfaces
{
    public interface INaServer
    {
        NaElement InvokeElem(NaElement element);
        string Vserver { get; set; }
    }

    public interface INaServerFactory
    {
        INaServer CreateServer(string serverAddress, string username, string password);
    }
}
