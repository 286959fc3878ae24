/*
 * Performs the client side of an Autodiscover lookup over HTTP(S). GetRedirectUrl probes a
 * domain's plain-HTTP autodiscover host for a redirect to an HTTPS endpoint. DiscoverTryUrl POSTs
 * an XML request for one email address to a given endpoint and deserializes the reply. The nested
 * XML classes define both message shapes for XmlSerializer; the response root carries either
 * account data or an error element, and only the namespace tells them apart. When self-signed
 * certificates are allowed, CertificateValidationCallBack is attached to the process-wide
 * ServicePointManager for one call and records its verdict in the static ourCertStatus, which
 * DiscoverTryUrl resets before the request and copies to its out parameter afterward.
 */
using System;
using LannoNex.Diagnostics;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;


namespace LannoNex.PowerControls
{
    public class Autodiscover
    {
        /// <summary>
        /// Used both to build the redirect probe address and to check a redirect target, whose path
        /// must equal this value, ignoring case.
        /// </summary>
        private const string AutodiscoverPath = @"/autodiscover/autodiscover.xml";
        /// <summary>
        /// Namespace of the request document; the Autodiscover root and the fields of its Request
        /// child are all written in it.
        /// </summary>
        private const string OutlookRequestNamespace =
            @"http://schemas.microsoft.com/exchange/autodiscover/outlook/requestschema/2006";
        /// <summary>
        /// Sent as AcceptableResponseSchema to ask for replies in this schema; a Response element
        /// in this namespace is also what binds to OutlookData when the reply is read.
        /// </summary>
        private const string OutlookResponseNamespace =
            @"http://schemas.microsoft.com/exchange/autodiscover/outlook/responseschema/2006a";
        /// <summary>
        /// Namespace of the response root; a Response element in this namespace binds to
        /// ErrorResponse rather than OutlookData.
        /// </summary>
        private const string AutodiscoverResponseNamespace =
            @"http://schemas.microsoft.com/exchange/autodiscover/responseschema/2006";

        /// <summary>
        /// Verdict of the most recent certificate check, written by CertificateValidationCallBack
        /// and read back by DiscoverTryUrl; being static, it is shared by every call in the
        /// process.
        /// </summary>
        private static CertificateStatus ourCertStatus;

        /// <summary>
        /// CertNone means the callback never ran, for example for a plain HTTP URL or when
        /// allowSelfSignedCerts is false; CertOk is a clean certificate, CertWarning an accepted
        /// self-signed one, CertFail a rejected one.
        /// </summary>
        public enum CertificateStatus
        {
            CertNone,
            CertOk,
            CertWarning,
            CertFail
        }

        /// <summary>
        /// Returns the deserialized reply, or null when any exception occurs along the way
        /// (connection failure, HTTP error status, rejected certificate, malformed XML); the
        /// exception message is only logged. certificateStatus is assigned in finally, so it is set
        /// even when the request fails.
        /// </summary>
        public static AutodiscoverResponseXml DiscoverTryUrl(string emailAddress, NetworkCredential nc, string url, bool allowSelfSignedCerts, out CertificateStatus certificateStatus)
        {
            const string methodName = "Autodiscover.DiscoverTryUrl";
            Logger.MethodStart(methodName, emailAddress, nc, url, allowSelfSignedCerts);
            // Reset before the request so a status left from an earlier call is not reported for
            // this one.
            ourCertStatus = CertificateStatus.CertNone;
            AutodiscoverResponseXml autodiscoverResponse = null;

            Logger.Write(string.Format("DiscoverTryUrl - Trying {0} at {1}...", emailAddress, url), TraceLevel.Verbose);

            try
            {
                // Exchange can have HTTPS URIs that have self-signed certificates installed. Here we
                // accept those and record the certificate status for the caller.
                if (allowSelfSignedCerts)
                {
                    // The handler is global, so it also judges every other HTTPS connection the
                    // process opens until finally removes it.
                    ServicePointManager.ServerCertificateValidationCallback += CertificateValidationCallBack;
                }

                WebRequest autodiscoverRequest = WebRequest.Create(url);
                // With no explicit credentials, the request authenticates as the user the process
                // runs under.
                if (nc == null)
                {
                    autodiscoverRequest.UseDefaultCredentials = true;
                }
                else
                {
                    autodiscoverRequest.Credentials = nc;
                }
                autodiscoverRequest.Method = "POST";
                autodiscoverRequest.ContentType = @"text/xml";
                // The body must be fully written and the stream closed before GetResponse, since
                // that call sends the completed request and reads the reply.
                Stream requestStream = autodiscoverRequest.GetRequestStream();

                // Serializing the request to a stream doesn't throw any exceptions for the WebRequest class
                SerializeRequest(emailAddress, requestStream);
                requestStream.Close();

                // Exceptions with WebRequest seem to be thrown later, i.e. not during initial creation and initialization.
                using (WebResponse webResponse = autodiscoverRequest.GetResponse())
                autodiscoverResponse = DeserializeResponse(webResponse.GetResponseStream());
            }
            catch (WebException webExcept)
            {
                Logger.Write(string.Format("DiscoverTryUrl - Exception was caught - {0}", webExcept.Message), TraceLevel.Error);
            }
            catch (Exception e)
            {
                Logger.Write(string.Format("DiscoverTryUrl - Exception was caught - {0}", e.Message), TraceLevel.Error);
            }
            finally
            {
                // Copied here so the caller gets whatever the callback recorded, even when the
                // request threw.
                certificateStatus = ourCertStatus;
                if (allowSelfSignedCerts)
                {
                    // Undo the above cert handler wire up, otherwise we'll just continue to keep adding them
                    ServicePointManager.ServerCertificateValidationCallback -= CertificateValidationCallBack;
                }

                GC.Collect();

                Logger.MethodEnd(methodName);
            }
            return autodiscoverResponse;
        }

        /* See additional description here: http://blogs.msdn.com/b/exchangedev/archive/2009/02/15/more-on-autodiscover.aspx */
        /* Also see more specific redirection instructions in step 3 of http://support.microsoft.com/kb/940881 */
        
        /// <summary>
        /// Query a specific domain name <see href="http://blogs.msdn.com/b/exchangedev/archive/2009/02/15/more-on-autodiscover.aspx">Microsoft documentation</see>
        /// </summary>
        /// <param name="domainName">the domain name to query</param>
        /// <returns>null if the domain name was not redirecting, otherwise returns the URL to query Autodiscover on.</returns>
        public static string GetRedirectUrl(string domainName)
        {
            const string methodName = "Autodiscover.GetRedirectUrl";
            Logger.MethodStart(methodName, domainName);

            string resultUri, addressTry;

            // For example, domainName "example.com" gives host autodiscover.example.com followed
            // by AutodiscoverPath, probed over plain HTTP, so no certificate check takes part.
            addressTry = "http://autodiscover." + domainName + AutodiscoverPath;
            Logger.Write(string.Format("{0} - Trying GET redirect URL on non-SSL URL {1}", methodName, addressTry), TraceLevel.Verbose);

            try
            {
                HttpWebRequest redirectRequest = (HttpWebRequest)WebRequest.Create(addressTry);
                redirectRequest.Method = "GET";
                // The probe is anonymous and must not follow redirects, because the Location
                // header of the 301 or 302 response itself is the result.
                redirectRequest.AuthenticationLevel = AuthenticationLevel.None;
                redirectRequest.ImpersonationLevel = System.Security.Principal.TokenImpersonationLevel.Anonymous;
                redirectRequest.AllowAutoRedirect = false;
                redirectRequest.PreAuthenticate = false;

                // GetResponse throws WebException for error statuses such as 404, which the catch
                // below logs; with auto-redirect off, a 301 or 302 comes back as a normal
                // response.
                using (HttpWebResponse myHttpWebResponse = (HttpWebResponse)redirectRequest.GetResponse())
                if (myHttpWebResponse.StatusCode == HttpStatusCode.MovedPermanently ||
                    myHttpWebResponse.StatusCode == HttpStatusCode.Found)
                {
                    resultUri = myHttpWebResponse.Headers["Location"];

                    bool resultUriIsValid = false;
                    if (!string.IsNullOrEmpty(resultUri))
                    {
                        UriBuilder uriResult = new UriBuilder(resultUri);
                        // Only an HTTPS target whose path equals AutodiscoverPath, ignoring case,
                        // is accepted; an http target, or https with any other path, is logged and
                        // rejected. A malformed Location makes UriBuilder throw
                        // UriFormatException, which is caught below.
                        resultUriIsValid = String.Compare(uriResult.Scheme, "https", true) == 0 && String.Compare(uriResult.Path, AutodiscoverPath, true) == 0;
                    }

                    if (resultUriIsValid)
                    {
                        // Good, return them the URL
                        Logger.Write(string.Format("{0} - {1} returns valid redirect url {2}", methodName, addressTry, resultUri), TraceLevel.Verbose);
                        return resultUri;
                    }
                    else
                    {
                        Logger.Write(string.Format("{0} - {1} returns invalid redirect url {2}", methodName, addressTry, resultUri), TraceLevel.Verbose);
                    }
                }
                else
                {
                    Logger.Write(string.Format("{0} - {1} is not configured for redirection", methodName, addressTry), TraceLevel.Verbose);
                }
            }
            catch (WebException webExcept)
            {
                Logger.Write(string.Format("{0} - Exception was caught: {1}", methodName, webExcept.Message), TraceLevel.Error);
            }
            catch (UriFormatException uriExcept)
            {
                Logger.Write(string.Format("{0} - Exception was caught: {1}", methodName, uriExcept.Message), TraceLevel.Error);
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
            // Reached for a non-redirect status, a rejected redirect target or a caught exception.
            return null;
        }

        /// <summary>
        /// Called during the TLS handshake while DiscoverTryUrl has it attached; returning true
        /// lets the connection proceed. A clean certificate returns true with CertOk. With chain
        /// errors, a self-signed certificate whose only non-clean status is UntrustedRoot becomes
        /// CertWarning and is accepted unless the host name also mismatches; any other chain status
        /// fails at once with CertFail. Errors without chain errors, such as a name mismatch alone
        /// or a missing certificate, return false.
        /// </summary>
        private static bool CertificateValidationCallBack(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            const string methodName = "Autodiscover.CertificateValidationCallBack";
            Logger.MethodStart(methodName);
            // Default verdict, overwritten below only when errors are found.
            ourCertStatus = CertificateStatus.CertOk;

            try
            {
                // If the certificate is a valid, signed certificate, return true.
                if (sslPolicyErrors == SslPolicyErrors.None)
                {
                    return true;
                }

                // If there are erorrs in the certificate chain, look at each error to determine the cause.
                if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateChainErrors) != 0)
                {
                    if (chain != null && chain.ChainStatus != null)
                    {
                        foreach (X509ChainStatus chainStatus in chain.ChainStatus)
                        {
                            // A chain entry is tolerated only when the certificate's Subject
                            // equals its Issuer and the entry is UntrustedRoot; the same status on
                            // a certificate with a different issuer falls to the else branch and
                            // fails.
                            if ((certificate.Subject == certificate.Issuer) &&
                                (chainStatus.Status == X509ChainStatusFlags.UntrustedRoot))
                            {
                                ourCertStatus = CertificateStatus.CertWarning;
                            }
                            else
                            {
                                // NoError entries are passed over; the first other status rejects
                                // the certificate without looking at later entries.
                                if (chainStatus.Status != X509ChainStatusFlags.NoError)
                                {
                                    Logger.Write(string.Format("{0} - Error status={1}, statusInformation={2}", methodName, chainStatus.Status.ToString(), chainStatus.StatusInformation), TraceLevel.Error);
                                    ourCertStatus = CertificateStatus.CertFail;

                                    // Bail out, we've got a status *OTHER* than UntrustedRoot
                                    return false;
                                }
                            }
                        }
                    }

                    // Allow self-signed certificates, i.e. ignore these errors, but not a certificate
                    // issued for another host name.
                    if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNameMismatch) != 0)
                    {
                        ourCertStatus = CertificateStatus.CertFail;
                        return false;
                    }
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
        /// True when the reply's Response element was in OutlookResponseNamespace; a null reply
        /// gives false.
        /// </summary>
        internal static bool IsOutlookDataReturned(AutodiscoverResponseXml autodiscoverResponse)
        {
            return (autodiscoverResponse != null && autodiscoverResponse.OutlookData != null);
        }

        /// <summary>
        /// True when the reply's Response element was in AutodiscoverResponseNamespace; a null
        /// reply gives false.
        /// </summary>
        internal static bool IsErrorResponseReturned(AutodiscoverResponseXml autodiscoverResponse)
        {
            return (autodiscoverResponse != null && autodiscoverResponse.ErrorResponse != null);
        }

        private static void SerializeRequest(string emailAddress, Stream requestStream)
        {
            // Writes the request straight into the open request stream and leaves that stream open
            // for DiscoverTryUrl to close.
            AutodiscoverRequestXml requestXml = AutodiscoverRequestXml.NewRequest(emailAddress);
            XmlSerializer serializer = new XmlSerializer(typeof(AutodiscoverRequestXml));
            serializer.Serialize(requestStream, requestXml);
        }

        private static AutodiscoverResponseXml DeserializeResponse(Stream responseStream)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(AutodiscoverResponseXml));
            // If the root element does not match the expected name and namespace, XmlSerializer
            // throws InvalidOperationException, which DiscoverTryUrl's general catch logs.
            return serializer.Deserialize(responseStream) as AutodiscoverResponseXml;
        }

        /// <summary>
        /// Points to reference for XML Serialization:
        /// http://support.microsoft.com/kb/325727
        /// http://msdn.microsoft.com/library/d68t4ch7(v=VS.100)
        /// http://msdn.microsoft.com/library/57a79xd0(v=VS.100)
        /// </summary>
        [XmlRoot(ElementName = @"Autodiscover", Namespace = OutlookRequestNamespace)]
        public class AutodiscoverRequestXml
        {
            /// <summary>
            /// With IsNullable false, a null Request is left out of the XML rather than written as
            /// a nil element.
            /// </summary>
            [XmlElement(IsNullable = false)]
            public RequestXml Request;

            /// <summary>
            /// Serializes as an Autodiscover root holding one Request with EMailAddress set to the
            /// address and AcceptableResponseSchema set to OutlookResponseNamespace.
            /// </summary>
            public static AutodiscoverRequestXml NewRequest(string address)
            {
                RequestXml newRequest = new RequestXml();
                newRequest.EMailAddress = address;
                newRequest.AcceptableResponseSchema = OutlookResponseNamespace;
                AutodiscoverRequestXml value =
                    new AutodiscoverRequestXml();
                value.Request = newRequest;
                return value;
            }
        }

        [XmlRoot(ElementName = @"Request", Namespace = OutlookRequestNamespace)]
        public class RequestXml
        {
            public string EMailAddress;
            public string AcceptableResponseSchema;
        }

        /// <summary>
        /// The two fields share the element name Response, so binding depends on the namespace
        /// alone: at most one is filled for a given reply and the other stays null.
        /// </summary>
        [XmlRoot(ElementName = @"Autodiscover", Namespace = AutodiscoverResponseNamespace)]
        public class AutodiscoverResponseXml
        {
            [XmlElement(IsNullable = false, ElementName = @"Response", Namespace = OutlookResponseNamespace)]
            public OutlookDataXml OutlookData;

            [XmlElement(IsNullable = false, ElementName = @"Response", Namespace = AutodiscoverResponseNamespace)]
            public ErrorResponseXml ErrorResponse;
        }

        [XmlRoot(ElementName = @"Response", Namespace = OutlookResponseNamespace)]
        public class OutlookDataXml
        {
            public UserXml User;
            public AccountXml Account;
        }

        [XmlRoot(ElementName = @"User", Namespace = OutlookResponseNamespace)]
        public class UserXml
        {
            public string DisplayName;
            public string LegacyDN;
            public string DeploymentId;
        }

        [XmlRoot(ElementName = @"Account", Namespace = OutlookResponseNamespace)]
        public class AccountXml
        {
            public string AccountType;
            public string Action;
            public string RedirectAddr;
            public string RedirectUrl;
            /// <summary>
            /// Protocol entries appear as repeated sibling Protocol elements with no wrapper
            /// element; each becomes one array item in document order, the order the index
            /// accessors in AutodiscoverRequest use.
            /// </summary>
            [XmlElement]
            public ProtocolXml[] Protocol;
            public string SSL;
            public string AuthPackage;
        }

        [XmlRoot(ElementName = @"Protocol", Namespace = OutlookResponseNamespace)]
        public class ProtocolXml
        {
            public string Type;
            public string Server;
            public string ServerDN;
            public string ServerVersion;
            public string MdbDN;
            public string ASUrl;
            public string OOFUrl;
            public string OABUrl;
            public string UMUrl;
            /// <summary>
            /// The three int fields stay 0 when their element is absent, and their text must parse
            /// as an integer or deserialization throws.
            /// </summary>
            public int Port;
            public int DirectoryPort;
            public int ReferralPort;
            public string FBPublish;
            public string SSL;
            public string TTL;
            public string AuthPackage;
            public string CertPrincipalName;
            public string ServerExclusiveConnect;
            public string PublicFolderServer;
            /// <summary>
            /// Receives every child element of Protocol not bound to a field above, kept as raw XML
            /// nodes.
            /// </summary>
            [XmlAnyElement]
            public Object[] OtherXml;
        }

        [XmlRoot(ElementName = @"Response", Namespace = AutodiscoverResponseNamespace)]
        public class ErrorResponseXml
        {
            public ErrorXml Error;
        }

        [XmlRoot(ElementName = @"Error", Namespace = AutodiscoverResponseNamespace)]
        public class ErrorXml
        {
            /// <summary>
            /// Time and Id are read from attributes of the Error element; the other fields come
            /// from child elements.
            /// </summary>
            [XmlAttribute]
            public string Time;
            [XmlAttribute]
            public string Id;
            /// <summary>
            /// Kept as text; AutodiscoverRequest.ErrorCode turns it into a number.
            /// </summary>
            public string ErrorCode;
            public string Message;
            public string DebugData;
        }
    }
}
