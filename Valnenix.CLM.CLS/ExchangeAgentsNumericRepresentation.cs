/*
 * Gives each agent a distinct power-of-two value from 1 to 32768, so a set of agents fits in one
 * integer as a bit mask.
 */
namespace Valnenix.CLM.CLS
{
    public enum ExchangeAgentsNumericRepresentation
    {
        AdministrativeServices  = 1,
        AdvancedSearchingExchange = 2,
        ArchiveMailboxes = 4, 
        ArcServe = 8,
        CommVault = 16,
        ContentAnalysis = 32,
        NetWorker = 64,
        HpStorageData = 128,
        IbmTivoliStorageManager = 256,
        PstAsSource = 512,
        PublicFolders = 1024,
        BackupExec = 2048,
        NetBackup = 4096,
        UltraBac = 8192,
        WindowsNtBackup = 16384,
        UmbrellaExchange = 32768,
        /// <summary>
        /// The sum of all sixteen members is 65535. Adding with + matches a bitwise OR only because
        /// every term is a distinct bit, and a new member is not included unless it is added here.
        /// </summary>
        All = BackupExec + NetBackup + ArcServe + UltraBac + NetWorker + CommVault + WindowsNtBackup + AdministrativeServices
                   + AdvancedSearchingExchange + UmbrellaExchange + ArchiveMailboxes + ContentAnalysis + PstAsSource + PublicFolders
                   + HpStorageData + IbmTivoliStorageManager
    }
}
