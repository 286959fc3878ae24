/*
 * Lets server-side service modules call back into the hosting server: report fatal errors, get a
 * named service's command object, write to the server audit log, and read the server's application
 * name.
 */
namespace LannoNex.PCAS.ServerInterface
{
    public interface IServerCommunicator
    {
        void NotifyOfFatalProcessingError(string fatalProcessingErrorMessage);
        IServiceCommandModuleObject GetServiceCommandObject(string serviceName, string applicationName, out Result result);
        void WriteEntryToServerAuditLog(string serviceName, string message);
        string ServerApplicationName();

        /// <summary>
        /// Used by AuditingServiceInformation.SetupParameters as the start of the audit log
        /// identifier.
        /// </summary>
        string AuditPathPrefix { get; }
    }
}
