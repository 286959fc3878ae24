/*
 * Connects a user, application and machine, and returns the service provider for that connection.
 */
namespace LannoNex.PCAS.ServerInterface
{
    public interface IConnectionProvider
    {
        IServiceProvider Connect(string user, string application, string machineName);
    }
}
