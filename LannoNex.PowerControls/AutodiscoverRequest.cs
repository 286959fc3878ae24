/*
 * Wraps one Autodiscover lookup as a stateful object. A QueryAutodiscoverUrl call stores the
 * deserialized reply in responseXml and the certificate verdict in myCertificateStatus, and every
 * accessor afterward reads only that stored reply, returning null, 0 or -1 when the part it needs
 * is absent. Protocol entries are walked with a cursor made of curProtocol and curProtocolIndex,
 * so GetFirstProtocolIndex must be called with a type before GetNextProtocolIndex, and the indexes
 * they return feed the per-protocol getters. QueryRedirectUrl does not touch the stored reply; it
 * only probes the address's domain for a redirect URL.
 */
using LannoNex.Diagnostics;
using System.Net;

namespace LannoNex.PowerControls
{
    public class AutodiscoverRequest
    {
        /// <summary>
        /// Cursor for the protocol walk; -1 means not started or no further match.
        /// </summary>
        private int curProtocolIndex = -1;
        /// <summary>
        /// Reply of the last query, or null if none has run or it failed; public, so callers may
        /// also read it directly.
        /// </summary>
        public Autodiscover.AutodiscoverResponseXml responseXml;
        private string curProtocol;
        private Autodiscover.CertificateStatus myCertificateStatus;

        public AutodiscoverRequest()
        {
            AllowSelfSignedCerts = false;
            myCertificateStatus = Autodiscover.CertificateStatus.CertNone;
        }

        public bool AllowSelfSignedCerts { get; set; }

        /// <summary>
        /// Passes null credentials to DiscoverTryUrl, so the request uses the process user's
        /// credentials. Returns true only when the reply holds an Account element; an error reply
        /// or failed request returns false, but responseXml still keeps any error reply so
        /// ErrorCode can be read.
        /// </summary>
        public bool QueryAutodiscoverUrl(string url, string emailAddress)
        {
            const string methodName = "AutodiscoverRequest.QueryAutodiscoverUrl";
            Logger.MethodStart(methodName, url, emailAddress);
            try
            {
                // Cleared before the call, so accessors never see an earlier query's reply.
                responseXml = null;
                responseXml = Autodiscover.DiscoverTryUrl(emailAddress, null, url, AllowSelfSignedCerts,
                                                          out myCertificateStatus);
                if (IsAccountDataReturned())
                {
                    return true;
                }
                return false;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Same flow as the other overload but with explicit credentials; the password is left out
        /// of the MethodStart log call.
        /// </summary>
        public bool QueryAutodiscoverUrl(string url, string emailAddress, string username, string password, string domain)
        {
            const string methodName = "AutodiscoverRequest.QueryAutodiscoverUrl";
            Logger.MethodStart(methodName, url, emailAddress, username, domain);
            try
            {

                responseXml = null;
                NetworkCredential cred = new NetworkCredential(username, password, domain);
                responseXml = Autodiscover.DiscoverTryUrl(emailAddress, cred, url, AllowSelfSignedCerts,
                                                          out myCertificateStatus);
                if (IsAccountDataReturned())
                {
                    return true;
                }
                return false;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        public string QueryRedirectUrl(string emailAddress, NetworkCredential nc)
        {
            const string methodName = "AutodiscoverRequest.QueryRedirectUrl";
            Logger.MethodStart(methodName, emailAddress);
            try
            {
                // Verify the email address is valid
                if (string.IsNullOrEmpty(emailAddress))
                {
                    return null;
                }

                string[] splits = emailAddress.Split(new char[] { '@' });
                // Make sure the first two splits are valid
                if (splits.Length < 2 || string.IsNullOrEmpty(splits[1]))
                {
                    return null;
                }

                return Autodiscover.GetRedirectUrl(splits[1]);
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        public bool IsErrorResponseReturned()
        {
            return Autodiscover.IsErrorResponseReturned(responseXml);
        }

        public bool IsOutlookDataReturned()
        {
            return Autodiscover.IsOutlookDataReturned(responseXml);
        }

        /// <summary>
        /// The gate most getters use: true only when the reply has OutlookData containing an
        /// Account.
        /// </summary>
        public bool IsAccountDataReturned()
        {
            if (IsOutlookDataReturned() && responseXml.OutlookData.Account != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 0 covers both a reply without account data and an Account with no Protocol elements.
        /// </summary>
        public int GetProtocolCount()
        {
            const string methodName = "AutodiscoverRequest.GetProtocolCount";
            Logger.MethodStart(methodName);
            try
            {
                if (IsAccountDataReturned() && responseXml.OutlookData.Account.Protocol != null)
                {
                    return responseXml.OutlookData.Account.Protocol.Length;
                }
                return 0;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Starts a new walk: stores protocolType for later GetNextProtocolIndex calls and returns
        /// the first matching index, or -1. Example: entries typed A, B, A searched with "a" give 0
        /// here, then 2 from GetNextProtocolIndex, then -1.
        /// </summary>
        public int GetFirstProtocolIndex(string protocolType)
        {
            const string methodName = "AutodiscoverRequest.GetFirstProtocolIndex";
            Logger.MethodStart(methodName, protocolType);
            try
            {
                curProtocolIndex = -1;
                curProtocol = protocolType;

                if (IsAccountDataReturned())
                {
                    curProtocolIndex = FindProtocol(responseXml.OutlookData.Account.Protocol, curProtocol, 0);
                }

                return curProtocolIndex;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Searches from one past the current index with the stored type; a caller loops until -1
        /// comes back, and each call depends on the curProtocolIndex the previous one left.
        /// </summary>
        public int GetNextProtocolIndex()
        {
            const string methodName = "AutodiscoverRequest.GetNextProtocolIndex";
            Logger.MethodStart(methodName);
            try
            {
                if (IsAccountDataReturned())
                {
                    curProtocolIndex = FindProtocol(responseXml.OutlookData.Account.Protocol, curProtocol, curProtocolIndex + 1);
                }
                return curProtocolIndex;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Valid indexes run from 0 to the protocol count minus 1; any other index, or a reply
        /// without account data, gives null.
        /// </summary>
        public string GetServer(int protocolIndex)
        {
            const string methodName = "AutodiscoverRequest.GetServer";
            Logger.MethodStart(methodName, protocolIndex);
            try
            {
                if (IsAccountDataReturned() && (protocolIndex >= 0) && (protocolIndex < responseXml.OutlookData.Account.Protocol.Length))
                {
                    return responseXml.OutlookData.Account.Protocol[protocolIndex].Server;
                }
                return null;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Same bounds rule as GetServer; returns the entry's PublicFolderServer text.
        /// </summary>
        public string GetPublicFolderServer(int protocolIndex)
        {
            const string methodName = "AutodiscoverRequest.GetPublicFolderServer";
            Logger.MethodStart(methodName, protocolIndex);
            try
            {
                if (IsAccountDataReturned() && (protocolIndex >= 0) && (protocolIndex < responseXml.OutlookData.Account.Protocol.Length))
                {
                    return responseXml.OutlookData.Account.Protocol[protocolIndex].PublicFolderServer;
                }
                return null;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Same bounds rule as GetServer; the SSL value is returned as raw text, not as a bool.
        /// </summary>
        public string GetSSL(int protocolIndex)
        {
            const string methodName = "AutodiscoverRequest.GetSSL";
            Logger.MethodStart(methodName, protocolIndex);
            try
            {
                if (IsAccountDataReturned() && (protocolIndex >= 0) && (protocolIndex < responseXml.OutlookData.Account.Protocol.Length))
                {
                    return responseXml.OutlookData.Account.Protocol[protocolIndex].SSL;
                }
                return null;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Same bounds rule as GetServer; returns the entry's AuthPackage text.
        /// </summary>
        public string GetAuthPackage(int protocolIndex)
        {
            const string methodName = "AutodiscoverRequest.GetAuthPackage";
            Logger.MethodStart(methodName, protocolIndex);
            try
            {
                if (IsAccountDataReturned() && (protocolIndex >= 0) && (protocolIndex < responseXml.OutlookData.Account.Protocol.Length))
                {
                    return responseXml.OutlookData.Account.Protocol[protocolIndex].AuthPackage;
                }
                return null;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Same bounds rule as GetServer; returns the entry's ServerExclusiveConnect text.
        /// </summary>
        public string GetServerExclusiveConnect(int protocolIndex)
        {
            const string methodName = "AutodiscoverRequest.GetServerExclusiveConnect";
            Logger.MethodStart(methodName, protocolIndex);
            try
            {
                if (IsAccountDataReturned() && (protocolIndex >= 0) && (protocolIndex < responseXml.OutlookData.Account.Protocol.Length))
                {
                    return responseXml.OutlookData.Account.Protocol[protocolIndex].ServerExclusiveConnect;
                }
                return null;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Same bounds rule as GetServer; returns the entry's CertPrincipalName text.
        /// </summary>
        public string GetCertPrincipalName(int protocolIndex)
        {
            const string methodName = "AutodiscoverRequest.GetCertPrincipalName";
            Logger.MethodStart(methodName, protocolIndex);
            try
            {
                if (IsAccountDataReturned() && (protocolIndex >= 0) && (protocolIndex < responseXml.OutlookData.Account.Protocol.Length))
                {
                    return responseXml.OutlookData.Account.Protocol[protocolIndex].CertPrincipalName;
                }
                return null;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Returns the first index at or after startIndex whose Type equals protocolType, ignoring
        /// case, or -1. A startIndex equal to the array length is let through and finds nothing; a
        /// null array, a negative start or a start beyond the length returns -1 directly.
        /// </summary>
        private int FindProtocol(Autodiscover.ProtocolXml[] protocolXml, string protocolType, int startIndex)
        {
            if ((protocolXml == null) || (startIndex < 0) || (startIndex > protocolXml.Length))
            {
                return -1;
            }

            int length = protocolXml.Length;
            for (int i = startIndex; i < length; i++)
            {
                if (protocolXml[i].Type.Equals(protocolType, System.StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Needs only OutlookData with a User element, not an Account, unlike the properties below.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (IsOutlookDataReturned() && (responseXml.OutlookData.User != null))
                {
                    return responseXml.OutlookData.User.DisplayName;
                }
                return null;
            }
        }

        public string Action
        {
            get
            {
                if (IsAccountDataReturned())
                {
                    return responseXml.OutlookData.Account.Action;
                }
                return null;
            }
        }

        public string RedirectAddr
        {
            get
            {
                if (IsAccountDataReturned())
                {
                    return responseXml.OutlookData.Account.RedirectAddr;
                }
                return null;
            }
        }

        public string RedirectUrl
        {
            get 
            {
                if (IsAccountDataReturned())
                {
                    return responseXml.OutlookData.Account.RedirectUrl;
                }
                return null;
            }
        }

        /// <summary>
        /// Verdict from the last query; CertNone until a query has run.
        /// </summary>
        public Autodiscover.CertificateStatus CertificateStatus
        {
            get
            {
                return myCertificateStatus;
            }
        }

        /// <summary>
        /// Parses the error reply's ErrorCode text as a short: "500" gives 500, while non-numeric
        /// text, a value outside -32768 to 32767 or a missing Error element throws and yields 0.
        /// Without an error reply the result is also 0.
        /// </summary>
        public int ErrorCode
        {
            get
            {
                if (IsErrorResponseReturned())
                {
                    short errorCode = 0;
                    try
                    {
                        errorCode = short.Parse(responseXml.ErrorResponse.Error.ErrorCode);
                    }
                    catch (System.Exception)
                    {
                        // Nothing we can do.
                        errorCode = 0;
                    }
                    return errorCode;
                }
                return 0;
            }
        }
    }
}
