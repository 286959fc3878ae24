/*
 * Translates agent identifiers three ways: to brand-specific display names, to single-bit flags
 * for a record's ExchFeatures value, and from a flag key back to a display name. Every display
 * string and prefix is read from BrandResourceWrapper.BrandSpecific when it is asked for, so the
 * wording comes from brand configuration rather than from this class.
 * GetNumericRepresentationForAgentID and GetAgentNameForKey handle the same sixteen agents, one in
 * each direction. The name switch covers many more agents and throws for any it lacks. The only
 * instance state is the encryption dictionary given at construction, which OemDict hands back.
 */
using Valnenix.CLM.CLS;
using Valnenix.BrandConfig;
using Valnenix.CLM.CLS.Interfaces;
using Valnenix.CLM.SharedTypes.PowerControlsAgents;

namespace Valnenix.CLM.CLS
{
    /// <summary>
    /// Maps agents to brand-specific display strings and to the bit flags used in a record's
    /// ExchFeatures field.
    /// </summary>
    public class AgentNameProvider : IAgentNameProvider
    {
        /// <summary>
        /// Holds the dictionary reference exactly as the constructor received it; nothing in this
        /// class replaces or changes it afterwards.
        /// </summary>
        private EncryptionDictionary oemDict;

        /// <summary>
        /// Takes the dictionary without a null check, so a null argument is stored and later
        /// returned unchanged by OemDict.
        /// </summary>
        public AgentNameProvider(EncryptionDictionary oemDict)
        {
            this.oemDict = oemDict;
        }
        /// <summary>
        /// Read on every get rather than cached, so callers always see the current brand resource
        /// value.
        /// </summary>
        public string AgentEnabledPrefix
        {
            get { return BrandResourceWrapper.BrandSpecific.Agents.STR_AGENT_ENABLED_PREFIX; }
        }
        /// <summary>
        /// Like AgentEnabledPrefix, this goes straight to the brand resources each time; the class
        /// adds no text of its own.
        /// </summary>
        public string AgentInactivePrefix
        {
            get { return BrandResourceWrapper.BrandSpecific.Agents.STR_AGENT_INACTIVE_PREFIX; }
        }
        /// <summary>
        /// Instance entry point for IAgentNameProvider. It shares the static switch, so callers
        /// through the interface get the same strings and the same IndexOutOfRangeException for an
        /// agent without a case.
        /// </summary>
        public string GetAgentName(PowerControlsAgent agentId)
        {
            return StaticGetAgentName(agentId);
        }

        /// <summary>
        /// Static so that callers without an instance can resolve names; GetAgentName only forwards
        /// here.
        /// </summary>
        public static string StaticGetAgentName(PowerControlsAgent agentId)
        {
            // Each case returns at once, so nothing falls through, and case order has no effect on
            // the result. For example, TivoliTsmAgent returns STR_AGENT_NAME_TIVOLI, and Unknown
            // reaches the throw below.
            switch (agentId)
            {
                case PowerControlsAgent.NtBackup:
                    return BrandResourceWrapper.BrandSpecific.Agents.STR_AGENT_NAME_NTBACKUP;
                case PowerControlsAgent.BackupExec:
                    return BrandResourceWrapper.BrandSpecific.Agents.STR_AGENT_NAME_BACKUPEXEC;
                case PowerControlsAgent.RenrilioNetWorker:
                    return BrandResourceWrapper.BrandSpecific.Agents.STR_AGENT_NAME_RENRILIO;
                case PowerControlsAgent.CaArcServe:
                    return BrandResourceWrapper.BrandSpecific.Agents.STR_AGENT_NAME_ARCSERVE;
                case PowerControlsAgent.NetBackup:
                    return BrandResourceWrapper.BrandSpecific.Agents.STR_AGENT_NAME_NETBACKUP;
                case PowerControlsAgent.TivoliTsmAgent:
                    return BrandResourceWrapper.BrandSpecific.Agents.STR_AGENT_NAME_TIVOLI;
                case PowerControlsAgent.PstSource:
                    return BrandResourceWrapper.BrandSpecific.Agents.STR_AGENT_NAME_PST_SOURCE;
                case PowerControlsAgent.HpDataProtector:
                    return BrandResourceWrapper.BrandSpecific.Agents.STR_AGENT_NAME_HP;
                case PowerControlsAgent.CommVault:
                    return BrandResourceWrapper.BrandSpecific.Agents.STR_AGENT_NAME_COMMVAULT;
                case PowerControlsAgent.UltraBac:
                    return BrandResourceWrapper.BrandSpecific.Agents.STR_AGENT_NAME_ULTRABAC;
                case PowerControlsAgent.AdvancedSearchingEx:
                    return BrandResourceWrapper.BrandSpecific.Agents.STR_AGENT_NAME_ADVANCED_SEARCH_EX;
                case PowerControlsAgent.ContentAnalysis:
                    return BrandResourceWrapper.BrandSpecific.Agents.STR_AGENT_NAME_CONTENT_ANALYSIS;
                case PowerControlsAgent.AdministrativeService:
                    return BrandResourceWrapper.BrandSpecific.Agents.STR_AGENT_NAME_ADMINISTRATIVE_SERVICE;
                case PowerControlsAgent.UmbrellaExchange:
                    return BrandResourceWrapper.BrandSpecific.Agents.STR_AGENT_NAME_UMBRELLA_EXCHANGE;
                case PowerControlsAgent.UmbrellaSharePoint:
                    return BrandResourceWrapper.BrandSpecific.Agents.STR_AGENT_NAME_UMBRELLA_SHAREPOINT;
                case PowerControlsAgent.UmbrellaSQL:
                    return BrandResourceWrapper.BrandSpecific.Agents.STR_AGENT_NAME_UMBRELLA_SQL;
                case PowerControlsAgent.AdvancedSearchingSP:
                    return BrandResourceWrapper.BrandSpecific.Agents.STR_AGENT_NAME_ADVANCED_SEARCH_SP;
                // NativeBackup reads a resource whose name lacks the NAME part that its neighbours
                // use; a resource key must be referenced exactly as it is spelled.
                case PowerControlsAgent.NativeBackup:
                    return BrandResourceWrapper.BrandSpecific.Agents.STR_AGENT_NATIVE_BACKUP;
                case PowerControlsAgent.MetaLogix:
                    return BrandResourceWrapper.BrandSpecific.Agents.STR_AGENT_NAME_METALOGIX;
                case PowerControlsAgent.PublicFolders:
                    return BrandResourceWrapper.BrandSpecific.Agents.STR_AGENT_NAME_PUBLIC_FOLDERS;
                case PowerControlsAgent.StorsimpleAgent:
                    return BrandResourceWrapper.BrandSpecific.Agents.STR_AGENT_NAME_STORSIMPLE;
                case PowerControlsAgent.ArchiveMailboxes:
                    return BrandResourceWrapper.BrandSpecific.Agents.STR_AGENT_NAME_ARCHIVE_MAILBOXES;
                case PowerControlsAgent.Ambient:
                    return BrandResourceWrapper.BrandSpecific.Agents.STR_AGENT_NAME_AMBIENT;
                case PowerControlsAgent.Cyber:
                    return BrandResourceWrapper.BrandSpecific.Agents.STR_AGENT_NAME_CYBER;
                case PowerControlsAgent.CyberQpe:
                    return BrandResourceWrapper.BrandSpecific.Agents.STR_AGENT_NAME_CYBER_QPE;
                case PowerControlsAgent.Crypto:
                    return BrandResourceWrapper.BrandSpecific.Agents.STR_AGENT_NAME_CRYPTO;
                case PowerControlsAgent.Electro:
                    return BrandResourceWrapper.BrandSpecific.Agents.STR_AGENT_NAME_ELECTRO;
                case PowerControlsAgent.GenericSignal:
                    return BrandResourceWrapper.BrandSpecific.Agents.STR_AGENT_NAME_GENERIC_SIGNAL;
                case PowerControlsAgent.Hep:
                    return BrandResourceWrapper.BrandSpecific.Agents.STR_AGENT_NAME_HEP;
                case PowerControlsAgent.Ind:
                    return BrandResourceWrapper.BrandSpecific.Agents.STR_AGENT_NAME_IND;
                case PowerControlsAgent.IndQpe:
                    return BrandResourceWrapper.BrandSpecific.Agents.STR_AGENT_NAME_IND_QPE;
                case PowerControlsAgent.Maint:
                    return BrandResourceWrapper.BrandSpecific.Agents.STR_AGENT_NAME_MAINT;
                case PowerControlsAgent.OtherInterferer:
                    return BrandResourceWrapper.BrandSpecific.Agents.STR_AGENT_NAME_OTHER_INTERFERER;
                case PowerControlsAgent.Phs:
                    return BrandResourceWrapper.BrandSpecific.Agents.STR_AGENT_NAME_PHS;
                case PowerControlsAgent.Satcom:
                    return BrandResourceWrapper.BrandSpecific.Agents.STR_AGENT_NAME_SATCOM;
                case PowerControlsAgent.SatcomQpe:
                    return BrandResourceWrapper.BrandSpecific.Agents.STR_AGENT_NAME_SATCOM_QPE;
                case PowerControlsAgent.Sea:
                    return BrandResourceWrapper.BrandSpecific.Agents.STR_AGENT_NAME_SEA;
                case PowerControlsAgent.GenSignalShared:
                    return BrandResourceWrapper.BrandSpecific.Agents.STR_AGENT_NAME_GEN_SIGNAL_SHARED;
                case PowerControlsAgent.HepShared:
                    return BrandResourceWrapper.BrandSpecific.Agents.STR_AGENT_NAME_HEP_SHARED;
                case PowerControlsAgent.PhaseShifter:
                    return BrandResourceWrapper.BrandSpecific.Agents.STR_AGENT_NAME_PHASE_SHIFTER;
                case PowerControlsAgent.SeaShared:
                    return BrandResourceWrapper.BrandSpecific.Agents.STR_AGENT_NAME_SEA_SHARED;
                case PowerControlsAgent.CSEX:
                    return BrandResourceWrapper.BrandSpecific.Agents.STR_AGENT_NAME_CSEX;
                case PowerControlsAgent.ESE:
                    return BrandResourceWrapper.BrandSpecific.Agents.STR_AGENT_NAME_ESE;
                case PowerControlsAgent.CsiLicenseServer:
                    return BrandResourceWrapper.BrandSpecific.Agents.STR_AGENT_NAME_CSI_LICENSE_SERVER;
                case PowerControlsAgent.ClsServer:
                    return BrandResourceWrapper.BrandSpecific.Agents.STR_AGENT_NAME_CLS_SERVER;
                case PowerControlsAgent.AutoForwarder:
                    return BrandResourceWrapper.BrandSpecific.Agents.STR_AGENT_NAME_AUTO_FORWARDER;
                case PowerControlsAgent.IEEExchMerge:
                    return BrandResourceWrapper.BrandSpecific.Agents.STR_AGENT_NAME_IEE_EXCH_MERGE;
                case PowerControlsAgent.IEEEOutlook:
                    return BrandResourceWrapper.BrandSpecific.Agents.STR_AGENT_NAME_IEEE_OUTLOOK;
                case PowerControlsAgent.IEE:
                    return BrandResourceWrapper.BrandSpecific.Agents.STR_AGENT_NAME_IEE;
                case PowerControlsAgent.IEEMerge:
                    return BrandResourceWrapper.BrandSpecific.Agents.STR_AGENT_NAME_IEE_MERGE;
                case PowerControlsAgent.IEEConvert:
                    return BrandResourceWrapper.BrandSpecific.Agents.STR_AGENT_NAME_IEE_CONVERT;
                case PowerControlsAgent.IEEMaster:
                    return BrandResourceWrapper.BrandSpecific.Agents.STR_AGENT_NAME_IEE_MASTER;
                case PowerControlsAgent.PCSQL:
                    return BrandResourceWrapper.BrandSpecific.Agents.STR_AGENT_NAME_PCSQL;
                case PowerControlsAgent.API:
                    return BrandResourceWrapper.BrandSpecific.Agents.STR_AGENT_NAME_API;
                case PowerControlsAgent.IFS:
                    return BrandResourceWrapper.BrandSpecific.Agents.STR_AGENT_NAME_IFS;
                case PowerControlsAgent.PDF:
                    return BrandResourceWrapper.BrandSpecific.Agents.STR_AGENT_NAME_PDF;
            }
            // Any agent without a case, including Unknown, throws rather than returning an empty
            // name, so a new agent value needs a case added here.
            throw new System.IndexOutOfRangeException("Unrecognized agent ID");
        }
        /// <summary>
        /// Returns the powers of 2 that represent the agent/feature for the CLMRecord's ExchFeatures
        /// </summary>
        public int GetNumericRepresentationForAgentID(PowerControlsAgent agentId)
        {
            // Stays -1 for agents that have no flag, such as NativeBackup, MetaLogix,
            // StorsimpleAgent, the SharePoint and SQL agents and Unknown; callers must check for
            // -1 before OR-ing it into a mask, because -1 has every bit set.
            int numericRep = -1;

            // Traced examples: TivoliTsmAgent sets 256 and returns it, while NativeBackup matches
            // no case and returns the initial -1.
            switch (agentId)
            {
                // Each agent owns one distinct power of two, so several agents combine into one
                // mask; for example CommVault (16) plus PstSource (512) gives 528. Reusing or
                // renumbering a bit changes how stored records read.
                case PowerControlsAgent.AdministrativeService:
                    // The sixteen cases use bits 0 through 15, so every value fits in an int and a
                    // full mask of all of them is 65535. A new agent needs a bit that none of
                    // these cases already uses.
                    numericRep = /*2^0*/1;
                    break;
                case PowerControlsAgent.AdvancedSearchingEx:
                    numericRep = /*2^1*/2;
                    break;
                case PowerControlsAgent.ArchiveMailboxes:
                    numericRep = /*2^2*/4;
                    break;
                case PowerControlsAgent.CaArcServe:
                    numericRep = /*2^3*/8;
                    break;
                case PowerControlsAgent.CommVault:
                    numericRep = /*2^4*/16;
                    break;
                case PowerControlsAgent.ContentAnalysis:
                    numericRep = /*2^5*/32;
                    break;
                case PowerControlsAgent.RenrilioNetWorker:
                    numericRep = /*2^6*/64;
                    break;
                case PowerControlsAgent.HpDataProtector:
                    numericRep = /*2^7*/128;
                    break;
                case PowerControlsAgent.TivoliTsmAgent:
                    numericRep = /*2^8*/256;
                    break;
                case PowerControlsAgent.PstSource:
                    numericRep = /*2^9*/512;
                    break;
                case PowerControlsAgent.PublicFolders:
                    numericRep = /*2^10*/1024;
                    break;
                case PowerControlsAgent.BackupExec:
                    numericRep = /*2^11*/2048;
                    break;
                case PowerControlsAgent.NetBackup:
                    numericRep = /*2^12*/4096;
                    break;
                case PowerControlsAgent.UltraBac:
                    numericRep = /*2^13*/8192;
                    break;
                case PowerControlsAgent.NtBackup:
                    numericRep = /*2^14*/16384;
                    break;
                case PowerControlsAgent.UmbrellaExchange:
                    numericRep = /*2^15*/32768;
                    break;
            }
            // One exit point, so the -1 default and every assigned bit leave by the same path.
            return numericRep;
        }
        /// <summary>
        /// Takes the value of what the corresponding record's ExchFeatures field to return the string representing that feature
        /// </summary>
        public string GetAgentNameForKey(ExchangeAgentsNumericRepresentation agentKey)
        {
            // The string.Empty starting value never reaches the caller on a normal return, because
            // the out parameter of GetAgentNameByKey must be assigned before that call returns.
            string agentName = string.Empty;
            // An unmatched key leaves the agent as Unknown, so the name comes from whatever
            // AgentInfo.GetAgentNameByKey returns for Unknown.
            PowerControlsAgent agentId = PowerControlsAgent.Unknown;

            // The key must be a single flag value; a combined mask such as 528 matches no case.
            switch (agentKey)
            {
                // These sixteen cases cover the same agents that get a bit in
                // GetNumericRepresentationForAgentID, with this switch running in the other
                // direction.
                case ExchangeAgentsNumericRepresentation.AdministrativeServices:
                    agentId = PowerControlsAgent.AdministrativeService;
                    break;
                case ExchangeAgentsNumericRepresentation.AdvancedSearchingExchange:
                    agentId = PowerControlsAgent.AdvancedSearchingEx;
                    break;
                case ExchangeAgentsNumericRepresentation.ArchiveMailboxes:
                    agentId = PowerControlsAgent.ArchiveMailboxes;
                    break;
                case ExchangeAgentsNumericRepresentation.ArcServe:
                    agentId = PowerControlsAgent.CaArcServe;
                    break;
                case ExchangeAgentsNumericRepresentation.CommVault:
                    agentId = PowerControlsAgent.CommVault;
                    break;
                case ExchangeAgentsNumericRepresentation.ContentAnalysis:
                    agentId = PowerControlsAgent.ContentAnalysis;
                    break;
                // The member names differ between the two enums here (NetWorker against
                // RenrilioNetWorker), and again for HP, Tivoli and NT Backup. The pairing
                // therefore has to be written out case by case and cannot be found by matching
                // names.
                case ExchangeAgentsNumericRepresentation.NetWorker:
                    agentId = PowerControlsAgent.RenrilioNetWorker;
                    break;
                case ExchangeAgentsNumericRepresentation.HpStorageData:
                    agentId = PowerControlsAgent.HpDataProtector;
                    break;
                case ExchangeAgentsNumericRepresentation.IbmTivoliStorageManager:
                    agentId = PowerControlsAgent.TivoliTsmAgent;
                    break;
                case ExchangeAgentsNumericRepresentation.PstAsSource:
                    agentId = PowerControlsAgent.PstSource;
                    break;
                case ExchangeAgentsNumericRepresentation.PublicFolders:
                    agentId = PowerControlsAgent.PublicFolders;
                    break;
                case ExchangeAgentsNumericRepresentation.BackupExec:
                    agentId = PowerControlsAgent.BackupExec;
                    break;
                case ExchangeAgentsNumericRepresentation.NetBackup:
                    agentId = PowerControlsAgent.NetBackup;
                    break;
                case ExchangeAgentsNumericRepresentation.UltraBac:
                    agentId = PowerControlsAgent.UltraBac;
                    break;
                case ExchangeAgentsNumericRepresentation.WindowsNtBackup:
                    agentId = PowerControlsAgent.NtBackup;
                    break;
                case ExchangeAgentsNumericRepresentation.UmbrellaExchange:
                    agentId = PowerControlsAgent.UmbrellaExchange;
                    break;
            }
            // Names here come from AgentInfo, not from StaticGetAgentName, so the two lookups can
            // disagree.
            AgentInfo.GetAgentNameByKey(agentId, out agentName);
            // This method adds no throw of its own for Unknown, unlike StaticGetAgentName.
            // Whatever AgentInfo wrote to agentName is returned as it stands.
            return agentName;
        }

        /// <summary>
        /// Read from the brand resources on each get, in the same way as the two prefix properties.
        /// </summary>
        public string AgentLetters
        {
            get { return BrandResourceWrapper.BrandSpecific.Agents.STR_AGENT_LETTERS; }
        }
        /// <summary>
        /// Returns the reference stored by the constructor, so callers share the same dictionary
        /// instance with this provider.
        /// </summary>
        public EncryptionDictionary OemDict { get { return oemDict; } }
    }
}
