/*
 * Queries a server connection for clustering, vserver selection and reachability.
 */
namespace LannoNex.NaWrapper.Interfaces
{
    public interface INaServerInfo
    {
        bool IsClustered(INaServer server);
        void SetVirtualServer(INaServer server, string vServerId);
        bool CheckServerAvailability(INaServer naServer);
    }
}
