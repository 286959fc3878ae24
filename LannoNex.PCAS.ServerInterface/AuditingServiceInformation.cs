/*
 * Builds the loosely typed object lists exchanged with the auditing service: setup lists,
 * per-message audit lists, and name, type and value triples. Each element's meaning comes from its
 * position, so the order of the Add calls is the layout the receiving side must match. Command
 * numbers are exposed as CommandSetup (1) and CommandAudit (2). Value names come from tokenised
 * strings expanded on every read, and value type codes from the numbers in ValueType.
 */
using System;
using System.Collections.Generic;
using LannoNex.AdminServer.Common.Tokeniser;
using LannoNex.General;
using LannoNex.General.ActiveDirectory;

namespace LannoNex.PCAS.ServerInterface
{
    public class AuditingServiceInformation
    {
        /// <summary>
        /// Type codes passed to MakeValue. Codes 0 to 4 describe primitive encodings, and codes
        /// from 1000 up identify particular settings. These are public static fields, not
        /// constants, so any code can reassign them.
        /// </summary>
        public class ValueType
        {
            public static uint PortNumber = 1000;
            public static uint ADSFlag = 1001;
            public static uint ServicePluginInfoList = 1002;
            public static uint PermissionsSettingFilePath = 1003;
            public static uint PermissionIterationIndex = 1004;
            /// <summary>
            /// Has no initialiser, so it holds 0.
            /// </summary>
            public static uint Integer;
            public static uint DateTime = 1;
            public static uint Boolean = 2;
            public static uint Str = 3;
            public static uint Str_Tab_Delimited = 4;
            public static uint PermissionRefusalRecord = 1005;
            public static uint PermissionTest = 1006;
            public static uint AuditLogFilePath = 1007;
        };

        /// <summary>
        /// Returns a four-element list: time string, message, transaction, and transaction ID as
        /// uint.
        /// </summary>
        static public List<Object> MakeParameterList(string message, string transaction, int transactionID)
        {
            List<Object> parameterList = new List<Object>();
            // "T" is the current culture's long time pattern, so only the time of day in UTC is
            // sent, not the date, formatted by the local machine's culture.
            parameterList.Add(DateTime.UtcNow.ToString("T"));
            parameterList.Add(message);
            parameterList.Add(transaction);
            // In an unchecked context a negative ID wraps, so -1 is sent as 4294967295.
            parameterList.Add((uint)transactionID);

            return parameterList;
        }

        static public List<Object> MakeParameterList(string message, string transaction)
        {
            // When no ID is given, the transaction ID is 0.
            return MakeParameterList(message, transaction, 0);
        }

        static public List<Object> MakeParameterList(string message)
        {
            // The transaction text is the expanded standalone-transaction tokenised string.
            return MakeParameterList(message, Expander.ExpandTokenisedString(TokenisedStrings.AUDIT_TRANSACTION_STANDALONE));
        }

        /// <summary>
        /// Returns a three-element list of name, type code and value. The value is always a string,
        /// so the receiver must parse it according to the type code.
        /// </summary>
        static public List<Object> MakeValue(string valueName, uint valueType, string valueValue)
        {
            List<Object> value = new List<Object>();
            value.Add(valueName);
            value.Add(valueType);
            value.Add(valueValue);

            return value;
        }

        /// <summary>
        /// The first three elements are the flags, in this fixed order, followed by one identifier
        /// string.
        /// </summary>
        static public List<Object> SetupParameters(bool checksumWanted, bool autoRollover, bool thisIsAServerLog, ApplicationInfo applicationInfo)
        {
            List<Object> parameterList = new List<Object>();

            parameterList.Add(checksumWanted);
            parameterList.Add(autoRollover);
            parameterList.Add(thisIsAServerLog);

            string user;

            ADItem aDItemForCurrentUser = ADCoreProvider.ADItemForCurrentUser(out user);
            // The identifier has the form "TitleAndVersion\Name (DomainName)\", e.g. "App 1.0\User
            // (DOMAIN)\", built from the current user's directory entry.
            parameterList.Add(applicationInfo.TitleAndVersion + "\\" + string.Format("{0} ({1})", aDItemForCurrentUser.Name, aDItemForCurrentUser.DomainName) + "\\");

            return parameterList;
        }

        /// <summary>
        /// Server-side variant: auto-rollover and server-log are always sent as false, and the
        /// identifier becomes AuditPathPrefix + "_" + TitleAndVersion + "\".
        /// </summary>
        static public List<Object> SetupParameters(bool checksumWanted, ApplicationInfo applicationInfo, IServerCommunicator serverCommunicator)
        {
            List<Object> parameterList = new List<Object>();

            parameterList.Add(checksumWanted);
            parameterList.Add(false);
            parameterList.Add(false);
            parameterList.Add(serverCommunicator.AuditPathPrefix + "_" + applicationInfo.TitleAndVersion + "\\");

            return parameterList;
        }

        static public String Name
        {
            get { return "Auditing Service"; }
        }
        /// <summary>
        /// Command numbers: audit is 2 and setup is 1.
        /// </summary>
        static public uint CommandAudit
        {
            get { return 2; }
        }
        static public uint CommandSetup
        {
            get { return 1; }
        }

        /// <summary>
        /// Names that go with the ValueType codes; each getter expands its tokenised string on
        /// every call.
        /// </summary>
        public class ValueName
        {
            public static string AuditLogValidationTest
            {
                get { return Expander.ExpandTokenisedString(TokenisedStrings.NAME_AUDIT_LOG_VALIDATION_TEST); }
            }
            public static string AuditLogFilePath
            {
                get { return Expander.ExpandTokenisedString(TokenisedStrings.NAME_AUDIT_LOG_FILEPATH); }
            }
            public static string Result
            {
                get { return Expander.ExpandTokenisedString(TokenisedStrings.NAME_RESULTS); }
            }
            public static string DateTime
            {
                get { return Expander.ExpandTokenisedString(TokenisedStrings.NAME_DATETIME); }
            }
            public static string PortNumber
            {
                get { return Expander.ExpandTokenisedString(TokenisedStrings.NAME_PORT_NUMBER); }
            }
            public static string ADSFlag
            {
                get { return Expander.ExpandTokenisedString(TokenisedStrings.NAME_ADS_FLAG); } 
            }
            public static string ServicePluginInfoList
            {
                get { return Expander.ExpandTokenisedString(TokenisedStrings.NAME_SERVICEPLUGININFOLIST); } 
            }
            public static string PermissionsSettingFilePath
            {
                get { return Expander.ExpandTokenisedString(TokenisedStrings.NAME_PERMISSIONSETTINGSFILEPATH); } 
            }
            public static string PermissionIterationIndex
            {
                get { return Expander.ExpandTokenisedString(TokenisedStrings.NAME_PERMISSION_ITERATION_INDEX); } 
            }
            public static string PermissionRefusalRecord
            {
                get { return Expander.ExpandTokenisedString(TokenisedStrings.NAME_PERMISSION_REFUSAL_RECORD); }
            }
            public static string PermissionTest
            {
                get { return Expander.ExpandTokenisedString(TokenisedStrings.NAME_PERMISSION_TEST); }
            }
        }
    }
}
