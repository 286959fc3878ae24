/*
 * Static, read-only brand values grouped in nested classes: one shared texts object, the full type
 * name of the OEM licence checker and, under Agents, fixed agent-related strings. Nothing is
 * computed, cached lazily or changed at run time, so no call order is needed; callers read the
 * values through the nested class path.
 */
namespace Valnenix.BrandConfig
{
    /// <summary>
    /// The brand-specific settings of this build: texts, agent names and the OEM licence check.
    /// </summary>
    public static class BrandResourceWrapper
    {
        /// <summary>
        /// Groups the brand values only; apart from the texts instance it holds no state.
        /// </summary>
        public static class BrandSpecific
        {
            /// <summary>
            /// Created once, when BrandSpecific is first used, and then returned as the same object
            /// on every read, so all callers share one instance.
            /// </summary>
            private static readonly BrandConfigurationTexts ourTexts = new BrandConfigurationTexts();

            /// <summary>
            /// There is no setter, so the shared texts object can be read but never replaced.
            /// </summary>
            public static BrandConfigurationTexts Texts
            {
                get { return ourTexts; }
            }

            /// <summary>
            /// Full name of the OEM licence checker type this brand applies.
            /// </summary>
            public static string OemLicenseCheckToApply
            {
                // The name is a plain string, not a Type, so nothing here checks that a type of
                // that name exists.
                get { return "Valnenix.CLM.OCA.Allezo.AllezoLicenseChecker"; }
            }

            /// <summary>
            /// Every member is const, so its value is copied into each calling assembly when that
            /// assembly is compiled; changing a value here takes effect there only after those
            /// assemblies are rebuilt.
            /// </summary>
            public static class Agents
            {
                /// <summary>
                /// The two letters every agent licence key of this brand carries.
                /// </summary>
                public const string STR_AGENT_LETTERS = "AG";
                /// <summary>
                /// Both prefixes end in a space, so a name placed straight after one reads, for
                /// example, "Inactive: Content Analysis".
                /// </summary>
                public const string STR_AGENT_ENABLED_PREFIX = "Enabled: ";
                public const string STR_AGENT_INACTIVE_PREFIX = "Inactive: ";
                public const string STR_AGENT_NAME_NTBACKUP = "NT Backup";
                public const string STR_AGENT_NAME_BACKUPEXEC = "Backup Exec";
                public const string STR_AGENT_NAME_RENRILIO = "Renrilio NetWorker";
                public const string STR_AGENT_NAME_ARCSERVE = "ARCserve";
                public const string STR_AGENT_NAME_NETBACKUP = "NetBackup";
                public const string STR_AGENT_NAME_TIVOLI = "Tivoli Storage Manager";
                public const string STR_AGENT_NAME_PST_SOURCE = "PST Source";
                public const string STR_AGENT_NAME_HP = "HP Data Protector";
                public const string STR_AGENT_NAME_COMMVAULT = "CommVault";
                public const string STR_AGENT_NAME_ULTRABAC = "UltraBac";
                public const string STR_AGENT_NAME_ADVANCED_SEARCH_EX = "Advanced Searching for Exchange";
                public const string STR_AGENT_NAME_ADVANCED_SEARCH_SP = "Advanced Searching for SharePoint";
                public const string STR_AGENT_NAME_CONTENT_ANALYSIS = "Content Analysis";
                public const string STR_AGENT_NAME_ADMINISTRATIVE_SERVICE = "Administrative Service";
                /// <summary>
                /// The three umbrella values are short single names, and each differs from every
                /// other value in this class.
                /// </summary>
                public const string STR_AGENT_NAME_UMBRELLA_EXCHANGE = "Exchange";
                public const string STR_AGENT_NAME_UMBRELLA_SHAREPOINT = "SharePoint";
                public const string STR_AGENT_NAME_UMBRELLA_SQL = "SQL Server";
                public const string STR_AGENT_NAME_METALOGIX = "Metalogix";
                public const string STR_AGENT_NAME_PUBLIC_FOLDERS = "Public Folders";
                public const string STR_AGENT_NAME_STORSIMPLE = "StorSimple";
                public const string STR_AGENT_NAME_ARCHIVE_MAILBOXES = "Archive Mailboxes";
                public const string STR_AGENT_NATIVE_BACKUP = "Native Backup";
                public const string STR_AGENT_NAME_AMBIENT = "Ambient";
                public const string STR_AGENT_NAME_CYBER = "Cyber";
                /// <summary>
                /// The Qpe and Shared variants are separate constants with their own values; none
                /// is built at run time by adding a suffix to a base name.
                /// </summary>
                public const string STR_AGENT_NAME_CYBER_QPE = "Cyber Qpe";
                public const string STR_AGENT_NAME_CRYPTO = "Crypto";
                public const string STR_AGENT_NAME_ELECTRO = "Electro";
                public const string STR_AGENT_NAME_GENERIC_SIGNAL = "Generic Signal";
                public const string STR_AGENT_NAME_HEP = "Hep";
                public const string STR_AGENT_NAME_IND = "Ind";
                public const string STR_AGENT_NAME_IND_QPE = "Ind Qpe";
                public const string STR_AGENT_NAME_MAINT = "Maint";
                public const string STR_AGENT_NAME_OTHER_INTERFERER = "Other Interferer";
                public const string STR_AGENT_NAME_PHS = "Phs";
                public const string STR_AGENT_NAME_SATCOM = "Satcom";
                public const string STR_AGENT_NAME_SATCOM_QPE = "Satcom Qpe";
                public const string STR_AGENT_NAME_SEA = "Sea";
                public const string STR_AGENT_NAME_GEN_SIGNAL_SHARED = "Gen Signal Shared";
                public const string STR_AGENT_NAME_HEP_SHARED = "Hep Shared";
                public const string STR_AGENT_NAME_PHASE_SHIFTER = "Phase Shifter";
                public const string STR_AGENT_NAME_SEA_SHARED = "Sea Shared";
                public const string STR_AGENT_NAME_CSEX = "CSEX";
                public const string STR_AGENT_NAME_ESE = "ESE";
                public const string STR_AGENT_NAME_CSI_LICENSE_SERVER = "Csi License Server";
                public const string STR_AGENT_NAME_CLS_SERVER = "Cls Server";
                public const string STR_AGENT_NAME_AUTO_FORWARDER = "Auto Forwarder";
                public const string STR_AGENT_NAME_IEE_EXCH_MERGE = "IEE Exch Merge";
                public const string STR_AGENT_NAME_IEEE_OUTLOOK = "IEEE Outlook";
                public const string STR_AGENT_NAME_IEE = "IEE";
                public const string STR_AGENT_NAME_IEE_MERGE = "IEE Merge";
                public const string STR_AGENT_NAME_IEE_CONVERT = "IEE Convert";
                public const string STR_AGENT_NAME_IEE_MASTER = "IEE Master";
                public const string STR_AGENT_NAME_PCSQL = "PCSQL";
                public const string STR_AGENT_NAME_API = "API";
                public const string STR_AGENT_NAME_IFS = "IFS";
                public const string STR_AGENT_NAME_PDF = "PDF";
            }
        }
    }
}
