// Stand-in for the filer SDK's NaServer (NetApp.Manage), which no package registry serves: written from the
// calls LannoNex.NaWrapper makes. InvokeElem posts the request, wrapped in a <netapp> envelope, as XML over
// HTTP with basic authentication to the server address ("host" or "host:port"), and returns the reply's
// <results> element as an NaElement.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace NetApp.Manage
{
    public class NaServer
    {
        private readonly string _server;
        private readonly string _version;
        private string _user;
        private string _password;

        public NaServer(string server, int majorVersion, int minorVersion)
        {
            _server = server;
            _version = majorVersion + "." + minorVersion;
        }

        /// <summary>Set, requests name this vserver, so the filer runs them in its context.</summary>
        public string Vserver { get; set; }

        public void SetAdminUser(string user, string password)
        {
            _user = user;
            _password = password;
        }

        /// <summary>
        /// Throws NaAuthException when the filer refuses the credentials (HTTP 401) and NaApiFailedException when
        /// it answers with status "failed"; other transport errors come out as they are.
        /// </summary>
        public NaElement InvokeElem(NaElement request)
        {
            var xml = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            xml.Append("<netapp version=\"").Append(_version).Append('"');
            if (!string.IsNullOrEmpty(Vserver))
            {
                xml.Append(" vfiler=\"").Append(System.Security.SecurityElement.Escape(Vserver)).Append('"');
            }
            xml.Append('>');
            request.WriteTo(xml);
            xml.Append("</netapp>");
            byte[] body = Encoding.UTF8.GetBytes(xml.ToString());

            var http = (HttpWebRequest)WebRequest.Create("http://" + _server + "/");
            http.Method = "POST";
            http.ContentType = "text/xml; charset=utf-8";
            http.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(_user + ":" + _password));
            http.ContentLength = body.Length;

            var reply = new XmlDocument();
            try
            {
                using (Stream stream = http.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
                using (var response = (HttpWebResponse)http.GetResponse())
                using (Stream stream = response.GetResponseStream())
                {
                    reply.Load(stream);
                }
            }
            catch (WebException e)
            {
                var response = e.Response as HttpWebResponse;
                if (response != null)
                {
                    response.Close();
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        throw new NaAuthException("Authorization failed for user '" + _user + "' on " + _server, e);
                    }
                }
                throw;
            }

            XmlElement results = reply.DocumentElement == null ? null : reply.DocumentElement["results"];
            if (results == null)
            {
                throw new NaApiFailedException("The reply from " + _server + " holds no results");
            }
            NaElement result = ToNaElement(results);
            if (result.GetAttr("status") == "failed")
            {
                throw new NaApiFailedException(result.GetAttr("reason") ?? "The request failed");
            }
            return result;
        }

        private static NaElement ToNaElement(XmlElement xml)
        {
            var element = new NaElement(xml.LocalName);
            foreach (XmlAttribute attribute in xml.Attributes)
            {
                element.SetAttr(attribute.LocalName, attribute.Value);
            }
            bool hasChildElements = false;
            foreach (XmlNode node in xml.ChildNodes)
            {
                var child = node as XmlElement;
                if (child != null)
                {
                    hasChildElements = true;
                    element.AddChildElement(ToNaElement(child));
                }
            }
            if (!hasChildElements)
            {
                element.SetContent(xml.InnerText);
            }
            return element;
        }
    }
}
