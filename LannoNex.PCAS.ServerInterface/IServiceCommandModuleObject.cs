/*
 * A service's command module: connected with the client's details, sent commands with a retry
 * count, and disconnected with a flag saying whether the disconnect was dirty.
 */
namespace LannoNex.PCAS.ServerInterface
{
    public interface IServiceCommandModuleObject
    {
        Result DoCommand(uint commandID, object commandParameters, out object commandResults, uint retryCount);
        Result Connect(ClientInfo clientInfo);
        Result Disconnect(bool disconnectWasDirty);
    }
}
