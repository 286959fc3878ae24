namespace LannoNex.AdminServer.Common.Tokeniser {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class TokenisedStrings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal TokenisedStrings() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("LannoNex.AdminServer.Common.Tokeniser.TokenisedStrings", typeof(TokenisedStrings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        public static string AUDIT_TRANSACTION_STANDALONE {
            get {
                return ResourceManager.GetString("AUDIT_TRANSACTION_STANDALONE", resourceCulture);
            }
        }
        
        public static string CAP_ABOUT_TO_REMOVE_CONNECTION {
            get {
                return ResourceManager.GetString("CAP_ABOUT_TO_REMOVE_CONNECTION", resourceCulture);
            }
        }
        
        public static string CAP_AUTO_CONNECTION {
            get {
                return ResourceManager.GetString("CAP_AUTO_CONNECTION", resourceCulture);
            }
        }
        
        public static string CAP_COMUNICATION_PROBLEM {
            get {
                return ResourceManager.GetString("CAP_COMUNICATION_PROBLEM", resourceCulture);
            }
        }
        
        public static string CAP_CONFIRM {
            get {
                return ResourceManager.GetString("CAP_CONFIRM", resourceCulture);
            }
        }
        
        public static string CAP_CONNECTION_ADS {
            get {
                return ResourceManager.GetString("CAP_CONNECTION_ADS", resourceCulture);
            }
        }
        
        public static string CAP_CONNECTION_MANUAL {
            get {
                return ResourceManager.GetString("CAP_CONNECTION_MANUAL", resourceCulture);
            }
        }
        
        public static string CAP_CONNECTION_REGISTRY {
            get {
                return ResourceManager.GetString("CAP_CONNECTION_REGISTRY", resourceCulture);
            }
        }
        
        public static string CAP_CONNECTION_UNKNOWN {
            get {
                return ResourceManager.GetString("CAP_CONNECTION_UNKNOWN", resourceCulture);
            }
        }
        
        public static string CAP_INVALID_PORT {
            get {
                return ResourceManager.GetString("CAP_INVALID_PORT", resourceCulture);
            }
        }
        
        public static string CAP_SERVER_ADDRESS {
            get {
                return ResourceManager.GetString("CAP_SERVER_ADDRESS", resourceCulture);
            }
        }
        
        public static string CAP_SERVER_NAME {
            get {
                return ResourceManager.GetString("CAP_SERVER_NAME", resourceCulture);
            }
        }
        
        public static string CAP_SERVICE_REQUEST_ERROR {
            get {
                return ResourceManager.GetString("CAP_SERVICE_REQUEST_ERROR", resourceCulture);
            }
        }
        
        public static string ERR_AUTO_NO_ADVERT {
            get {
                return ResourceManager.GetString("ERR_AUTO_NO_ADVERT", resourceCulture);
            }
        }
        
        public static string ERR_COMM_EXCEPTION {
            get {
                return ResourceManager.GetString("ERR_COMM_EXCEPTION", resourceCulture);
            }
        }
        
        public static string ERR_COMM_TIMEOUT {
            get {
                return ResourceManager.GetString("ERR_COMM_TIMEOUT", resourceCulture);
            }
        }
        
        public static string ERR_CONNECT_EXCEPTION {
            get {
                return ResourceManager.GetString("ERR_CONNECT_EXCEPTION", resourceCulture);
            }
        }
        
        public static string ERR_CONNECT_NO_SERVER {
            get {
                return ResourceManager.GetString("ERR_CONNECT_NO_SERVER", resourceCulture);
            }
        }
        
        public static string ERR_CONNECT_NO_SERVICE {
            get {
                return ResourceManager.GetString("ERR_CONNECT_NO_SERVICE", resourceCulture);
            }
        }
        
        public static string ERR_CONNECTION_FAILED {
            get {
                return ResourceManager.GetString("ERR_CONNECTION_FAILED", resourceCulture);
            }
        }
        
        public static string ERR_FAILED_TO_GET_SERVER_LIST_FROM_ADS {
            get {
                return ResourceManager.GetString("ERR_FAILED_TO_GET_SERVER_LIST_FROM_ADS", resourceCulture);
            }
        }
        
        public static string ERR_INVALID_PORT {
            get {
                return ResourceManager.GetString("ERR_INVALID_PORT", resourceCulture);
            }
        }
        
        public static string ERR_INVALID_SERVICE_INDEX {
            get {
                return ResourceManager.GetString("ERR_INVALID_SERVICE_INDEX", resourceCulture);
            }
        }
        
        public static string ERR_INVALID_SESSION_NUMBER {
            get {
                return ResourceManager.GetString("ERR_INVALID_SESSION_NUMBER", resourceCulture);
            }
        }
        
        public static string ERR_MISSING_MANDATORY_SERVICES {
            get {
                return ResourceManager.GetString("ERR_MISSING_MANDATORY_SERVICES", resourceCulture);
            }
        }
        
        public static string ERR_MUSTCLOSE_BEFOREOPENING {
            get {
                return ResourceManager.GetString("ERR_MUSTCLOSE_BEFOREOPENING", resourceCulture);
            }
        }
        
        public static string ERR_NO_SERVICE {
            get {
                return ResourceManager.GetString("ERR_NO_SERVICE", resourceCulture);
            }
        }
        
        public static string ERR_OPERATION_FAILED {
            get {
                return ResourceManager.GetString("ERR_OPERATION_FAILED", resourceCulture);
            }
        }
        
        public static string ERR_SERVER_ALREADY_EXISTS {
            get {
                return ResourceManager.GetString("ERR_SERVER_ALREADY_EXISTS", resourceCulture);
            }
        }
        
        public static string ERR_SERVICE_ERROR {
            get {
                return ResourceManager.GetString("ERR_SERVICE_ERROR", resourceCulture);
            }
        }
        
        public static string ERR_SERVICE_ID_UNKNOWN {
            get {
                return ResourceManager.GetString("ERR_SERVICE_ID_UNKNOWN", resourceCulture);
            }
        }
        
        public static string ERR_SERVICE_NAME_UNKNOWN {
            get {
                return ResourceManager.GetString("ERR_SERVICE_NAME_UNKNOWN", resourceCulture);
            }
        }
        
        public static string ERR_USER_ABORTED {
            get {
                return ResourceManager.GetString("ERR_USER_ABORTED", resourceCulture);
            }
        }
        
        public static string MSG_CONNECT_TO_REMOTEMACHINE {
            get {
                return ResourceManager.GetString("MSG_CONNECT_TO_REMOTEMACHINE", resourceCulture);
            }
        }
        
        public static string MSG_CONNECTION_PROGRESS {
            get {
                return ResourceManager.GetString("MSG_CONNECTION_PROGRESS", resourceCulture);
            }
        }
        
        public static string MSG_DETERMINE_MACHINE_NAME {
            get {
                return ResourceManager.GetString("MSG_DETERMINE_MACHINE_NAME", resourceCulture);
            }
        }
        
        public static string MSG_GET_SERVICELIST {
            get {
                return ResourceManager.GetString("MSG_GET_SERVICELIST", resourceCulture);
            }
        }
        
        public static string MSG_LIST_OF_KNOWN_SERVERS {
            get {
                return ResourceManager.GetString("MSG_LIST_OF_KNOWN_SERVERS", resourceCulture);
            }
        }
        
        public static string MSG_NO_KNOWN_ADDRESS {
            get {
                return ResourceManager.GetString("MSG_NO_KNOWN_ADDRESS", resourceCulture);
            }
        }
        
        public static string MSG_Q_MANAGE {
            get {
                return ResourceManager.GetString("MSG_Q_MANAGE", resourceCulture);
            }
        }
        
        public static string MSG_Q_TRY_AGAIN {
            get {
                return ResourceManager.GetString("MSG_Q_TRY_AGAIN", resourceCulture);
            }
        }
        
        public static string MSG_REFUSALS_CHANGED {
            get {
                return ResourceManager.GetString("MSG_REFUSALS_CHANGED", resourceCulture);
            }
        }
        
        public static string NAME_ADS_FLAG {
            get {
                return ResourceManager.GetString("NAME_ADS_FLAG", resourceCulture);
            }
        }
        
        public static string NAME_AUDIT_LOG_FILEPATH {
            get {
                return ResourceManager.GetString("NAME_AUDIT_LOG_FILEPATH", resourceCulture);
            }
        }
        
        public static string NAME_AUDIT_LOG_VALIDATION_TEST {
            get {
                return ResourceManager.GetString("NAME_AUDIT_LOG_VALIDATION_TEST", resourceCulture);
            }
        }
        
        public static string NAME_DATETIME {
            get {
                return ResourceManager.GetString("NAME_DATETIME", resourceCulture);
            }
        }
        
        public static string NAME_PERMISSION_ITERATION_INDEX {
            get {
                return ResourceManager.GetString("NAME_PERMISSION_ITERATION_INDEX", resourceCulture);
            }
        }
        
        public static string NAME_PERMISSION_REFUSAL_RECORD {
            get {
                return ResourceManager.GetString("NAME_PERMISSION_REFUSAL_RECORD", resourceCulture);
            }
        }
        
        public static string NAME_PERMISSION_TEST {
            get {
                return ResourceManager.GetString("NAME_PERMISSION_TEST", resourceCulture);
            }
        }
        
        public static string NAME_PERMISSIONSETTINGSFILEPATH {
            get {
                return ResourceManager.GetString("NAME_PERMISSIONSETTINGSFILEPATH", resourceCulture);
            }
        }
        
        public static string NAME_PORT_NUMBER {
            get {
                return ResourceManager.GetString("NAME_PORT_NUMBER", resourceCulture);
            }
        }
        
        public static string NAME_RESULTS {
            get {
                return ResourceManager.GetString("NAME_RESULTS", resourceCulture);
            }
        }
        
        public static string NAME_SERVICEPLUGININFOLIST {
            get {
                return ResourceManager.GetString("NAME_SERVICEPLUGININFOLIST", resourceCulture);
            }
        }
        
        public static string QUERY_ARE_YOU_SURE_REMOVE_CONNECTION {
            get {
                return ResourceManager.GetString("QUERY_ARE_YOU_SURE_REMOVE_CONNECTION", resourceCulture);
            }
        }
        
        public static string RESERVED_PORT_NUMBER {
            get {
                return ResourceManager.GetString("RESERVED_PORT_NUMBER", resourceCulture);
            }
        }
        
        public static string STR_REG_ROOT_PATH {
            get {
                return ResourceManager.GetString("STR_REG_ROOT_PATH", resourceCulture);
            }
        }
        
        public static string USER_NOT_IN_AD {
            get {
                return ResourceManager.GetString("USER_NOT_IN_AD", resourceCulture);
            }
        }
    }
}
