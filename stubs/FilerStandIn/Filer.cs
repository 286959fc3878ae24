// Filer stand-in: a small HTTP server on 127.0.0.1 that answers the four requests LannoNex.NaWrapper sends
// through stubs/NetApp.Manage (the empty-credential probe, system-get-version, vserver-get-iter,
// ems-autosupport-log) from its own state: one user and password, a clustered flag, a list of vservers, and the
// ASUP messages it has received, which it keeps and prints. Not a filer; for runs and tests on this machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;

namespace FilerStandIn
{
    public class Vserver
    {
        public Vserver(string name, string uuid)
        {
            Name = name;
            Uuid = uuid;
        }

        public string Name { get; private set; }
        public string Uuid { get; private set; }
    }

    /// <summary>One ems-autosupport-log request: the vserver it ran in (or null) and its fields in order.</summary>
    public class AsupMessage
    {
        public string Vserver;
        public List<KeyValuePair<string, string>> Fields = new List<KeyValuePair<string, string>>();

        public string this[string field]
        {
            get
            {
                foreach (KeyValuePair<string, string> pair in Fields)
                {
                    if (pair.Key == field) return pair.Value;
                }
                return null;
            }
        }

        public override string ToString()
        {
            var text = new StringBuilder("ASUP message received" + (Vserver == null ? "" : " in vserver " + Vserver) + ":");
            foreach (KeyValuePair<string, string> pair in Fields)
            {
                text.Append(Environment.NewLine).Append("  ").Append(pair.Key).Append(" = ").Append(pair.Value);
            }
            return text.ToString();
        }
    }

    public class Filer : IDisposable
    {
        private readonly string _user;
        private readonly string _password;
        private readonly bool _clustered;
        private readonly List<Vserver> _vservers;
        private readonly List<AsupMessage> _received = new List<AsupMessage>();
        private readonly TextWriter _log;
        private HttpListener _listener;

        public Filer(string user, string password, bool clustered, IEnumerable<Vserver> vservers, TextWriter log)
        {
            _user = user;
            _password = password;
            _clustered = clustered;
            _vservers = new List<Vserver>(vservers);
            _log = log ?? TextWriter.Null;
        }

        public List<AsupMessage> Received
        {
            get { lock (_received) return new List<AsupMessage>(_received); }
        }

        public void Start(int port)
        {
            _listener = new HttpListener();
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            var thread = new Thread(Serve) { IsBackground = true };
            thread.Start();
        }

        public void Dispose()
        {
            if (_listener != null)
            {
                _listener.Close();
                _listener = null;
            }
        }

        private void Serve()
        {
            HttpListener listener = _listener;
            while (listener != null && listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return; // closed
                }
                try
                {
                    Answer(context);
                }
                catch (Exception e)
                {
                    _log.WriteLine("Request failed: " + e.Message);
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            if (!Authorised(context.Request.Headers["Authorization"]))
            {
                context.Response.StatusCode = 401;
                context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"FilerStandIn\"");
                return;
            }

            string results;
            var request = new XmlDocument();
            try
            {
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    request.LoadXml(reader.ReadToEnd());
                }
                XmlElement envelope = request.DocumentElement;
                XmlElement api = envelope == null ? null : FirstElement(envelope);
                string vserver = envelope == null ? null : envelope.GetAttribute("vfiler");
                results = api == null ? Failed("The request names no API") : Invoke(api, vserver == "" ? null : vserver);
            }
            catch (XmlException e)
            {
                results = Failed("The request is not valid XML: " + e.Message);
            }

            byte[] body = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><netapp>" + results + "</netapp>");
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
        }

        /// <summary>Basic authentication with this filer's user and password; the empty user never gets in.</summary>
        private bool Authorised(string header)
        {
            if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase)) return false;
            string pair;
            try
            {
                pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
            }
            catch (FormatException)
            {
                return false;
            }
            int colon = pair.IndexOf(':');
            if (colon <= 0) return false;
            return pair.Substring(0, colon) == _user && pair.Substring(colon + 1) == _password;
        }

        private string Invoke(XmlElement api, string vserver)
        {
            switch (api.Name)
            {
                case "system-get-version":
                    // The version is always the fixed text FilerStandIn, where a real filer
                    // reports its own software release; only is-clustered follows the
                    // constructor's flag.
                    return "<results status=\"passed\"><version>FilerStandIn</version><is-clustered>"
                        + (_clustered ? "true" : "false") + "</is-clustered></results>";
                case "vserver-get-iter":
                    return ListVservers(api);
                case "ems-autosupport-log":
                    return LogAsup(api, vserver);
                default:
                    return Failed("Unknown API: " + api.Name);
            }
        }

        private string ListVservers(XmlElement api)
        {
            XmlNode uuid = api.SelectSingleNode("query/vserver-info/uuid");
            XmlNode maxRecords = api.SelectSingleNode("max-records");
            // max-records only cuts the list short, and unlike a real filer's iterator no next-tag
            // is returned, so a caller that pages through the results sees only the first page.
            int max = maxRecords == null ? int.MaxValue : int.Parse(maxRecords.InnerText);

            var records = new StringBuilder();
            int count = 0;
            foreach (Vserver vs in _vservers)
            {
                if (count == max) break;
                if (uuid != null && vs.Uuid != uuid.InnerText) continue;
                records.Append("<vserver-info><vserver-name>").Append(SecurityElement.Escape(vs.Name)).Append("</vserver-name></vserver-info>");
                count++;
            }
            return "<results status=\"passed\">"
                + (count == 0 ? "" : "<attributes-list>" + records + "</attributes-list>")
                + "<num-records>" + count + "</num-records></results>";
        }

        private string LogAsup(XmlElement api, string vserver)
        {
            // A clustered filer runs this request only in the context of one of its vservers.
            if (_clustered && _vservers.Find(v => v.Name == vserver) == null)
            {
                return Failed("ems-autosupport-log needs a vserver on a clustered filer");
            }
            var message = new AsupMessage { Vserver = vserver };
            foreach (XmlNode node in api.ChildNodes)
            {
                if (node is XmlElement)
                {
                    message.Fields.Add(new KeyValuePair<string, string>(node.Name, node.InnerText));
                }
            }
            lock (_received)
            {
                _received.Add(message);
            }
            _log.WriteLine(message);
            _log.Flush();
            return "<results status=\"passed\"/>";
        }

        private static XmlElement FirstElement(XmlElement parent)
        {
            foreach (XmlNode node in parent.ChildNodes)
            {
                if (node is XmlElement) return (XmlElement)node;
            }
            return null;
        }

        private static string Failed(string reason)
        {
            return "<results status=\"failed\" reason=\"" + SecurityElement.Escape(reason) + "\"/>";
        }
    }
}
