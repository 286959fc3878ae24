// Stand-in for an Exchange Autodiscover endpoint (not the real server): a small HTTP listener on 127.0.0.1 that
// answers the Outlook Autodiscover POST of LannoNex.PowerControls from its own short list of mailboxes,
// the Autodiscover error reply (code 600) for an address it does not hold, and the anonymous GET redirect probe
// for http://autodiscover.<domain>/autodiscover/autodiscover.xml of a domain it holds (when reached as a proxy).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;

namespace AutodiscoverStandIn
{
    public class StandInServer
    {
        private const string AutodiscoverPath = "/autodiscover/autodiscover.xml";
        private const string RequestNamespace = "http://schemas.microsoft.com/exchange/autodiscover/outlook/requestschema/2006";
        private const string OutlookResponseNamespace = "http://schemas.microsoft.com/exchange/autodiscover/outlook/responseschema/2006a";
        private const string ResponseNamespace = "http://schemas.microsoft.com/exchange/autodiscover/responseschema/2006";

        private class Protocol
        {
            public string Type, Server, ServerDN, ServerVersion, PublicFolderServer, SSL, AuthPackage, CertPrincipalName, ServerExclusiveConnect;
            public int Port;
        }

        private class Mailbox
        {
            public string Address, DisplayName, LegacyDN, Action;
            public Protocol[] Protocols;
        }

        private static Mailbox NewMailbox(string alias, string domain, string displayName, string mailboxServer, string frontEnd)
        {
            string org = domain.Split('.')[0];
            string serverDN = "/o=" + org + "/ou=Exchange Administrative Group/cn=Configuration/cn=Servers/cn=" + mailboxServer.Split('.')[0];
            return new Mailbox
            {
                Address = alias + "@" + domain,
                DisplayName = displayName,
                LegacyDN = "/o=" + org + "/ou=Exchange Administrative Group/cn=Recipients/cn=" + alias,
                Action = "settings",
                Protocols = new[]
                {
                    new Protocol { Type = "EXCH", Server = mailboxServer, ServerDN = serverDN, ServerVersion = "738180DA", PublicFolderServer = mailboxServer, AuthPackage = "Kerb" },
                    new Protocol { Type = "EXPR", Server = frontEnd, SSL = "On", AuthPackage = "Ntlm", CertPrincipalName = "msstd:" + frontEnd, ServerExclusiveConnect = "Off" },
                    new Protocol { Type = "WEB", Server = frontEnd, SSL = "On", Port = 443 }
                }
            };
        }

        private readonly Dictionary<string, Mailbox> myMailboxes = new Dictionary<string, Mailbox>(StringComparer.OrdinalIgnoreCase);
        private readonly TcpListener myListener;

        public StandInServer(int port)
        {
            foreach (Mailbox m in new[]
            {
                NewMailbox("jo.baxter", "corp.example", "Jo Baxter", "mbx01.corp.example", "mail.corp.example"),
                NewMailbox("sam.ortiz", "corp.example", "Sam Ortiz", "mbx02.corp.example", "mail.corp.example"),
                NewMailbox("lee.chan", "branch.example", "Lee Chan", "exch.branch.example", "owa.branch.example")
            })
            {
                myMailboxes[m.Address] = m;
            }
            myListener = new TcpListener(IPAddress.Loopback, port);
        }

        /// <summary>The port listened on (useful when started with port 0).</summary>
        public int Port { get { return ((IPEndPoint)myListener.LocalEndpoint).Port; } }

        public void Start()
        {
            myListener.Start();
            new Thread(AcceptLoop) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            myListener.Stop();
        }

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try { client = myListener.AcceptTcpClient(); }
                catch (Exception) { return; }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    string requestLine = ReadLine(stream);
                    if (string.IsNullOrEmpty(requestLine)) return;
                    var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    for (string line = ReadLine(stream); !string.IsNullOrEmpty(line); line = ReadLine(stream))
                    {
                        int colon = line.IndexOf(':');
                        if (colon > 0) headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                    }
                    if (headers.ContainsKey("Expect")) WriteAscii(stream, "HTTP/1.1 100 Continue\r\n\r\n");
                    // Only a body with a Content-Length is read; unlike a general HTTP server,
                    // this one does not handle a chunked body and reads it as empty.
                    byte[] body = new byte[headers.ContainsKey("Content-Length") ? int.Parse(headers["Content-Length"]) : 0];
                    for (int read = 0, n; read < body.Length; read += n)
                    {
                        if ((n = stream.Read(body, read, body.Length - read)) == 0) return;
                    }

                    string[] parts = requestLine.Split(' ');
                    string method = parts[0];
                    string target = parts.Length > 1 ? parts[1] : "/";
                    string host;
                    headers.TryGetValue("Host", out host);
                    string path = target;
                    if (target.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
                    {
                        // Request line in absolute form: the caller reached us as its HTTP proxy.
                        Uri uri = new Uri(target);
                        host = uri.Host;
                        path = uri.AbsolutePath;
                    }
                    host = (host ?? "").Split(':')[0];
                    Console.WriteLine("{0} {1} (host {2})", method, path, host);

                    if (!string.Equals(path, AutodiscoverPath, StringComparison.OrdinalIgnoreCase))
                    {
                        WriteResponse(stream, "404 Not Found", null, null);
                    }
                    else if (method == "POST")
                    {
                        // A real Autodiscover server asks for credentials before answering this
                        // POST, but this one answers any caller without authentication.
                        WriteResponse(stream, "200 OK", null, Answer(Encoding.UTF8.GetString(body)));
                    }
                    else if (method == "GET" && host.StartsWith("autodiscover.", StringComparison.OrdinalIgnoreCase) && HoldsDomain(host.Substring("autodiscover.".Length)))
                    {
                        WriteResponse(stream, "302 Found", "https://" + host.ToLowerInvariant() + AutodiscoverPath, null);
                    }
                    else
                    {
                        WriteResponse(stream, "404 Not Found", null, null);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("Request failed: " + e.Message);
                }
            }
        }

        private bool HoldsDomain(string domain)
        {
            foreach (string address in myMailboxes.Keys)
            {
                if (address.EndsWith("@" + domain, StringComparison.OrdinalIgnoreCase)) return true;
            }
            return false;
        }

        /// <summary>Builds the Autodiscover reply to a request body.</summary>
        private string Answer(string requestBody)
        {
            string address = null, schema = null;
            try
            {
                var doc = new XmlDocument();
                doc.LoadXml(requestBody);
                var ns = new XmlNamespaceManager(doc.NameTable);
                ns.AddNamespace("r", RequestNamespace);
                address = doc.SelectSingleNode("/r:Autodiscover/r:Request/r:EMailAddress", ns)?.InnerText;
                schema = doc.SelectSingleNode("/r:Autodiscover/r:Request/r:AcceptableResponseSchema", ns)?.InnerText;
            }
            catch (XmlException)
            {
            }

            Mailbox mailbox;
            if (address == null || schema != OutlookResponseNamespace || !myMailboxes.TryGetValue(address, out mailbox))
            {
                // Every failure here, an unknown address included, gets error 600 Invalid Request,
                // whereas a real Autodiscover server answers an unknown address with error 500.
                return ErrorReply("600", "Invalid Request", address);
            }

            var sb = new StringBuilder();
            sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<Autodiscover xmlns=\"").Append(ResponseNamespace).Append("\">");
            sb.Append("<Response xmlns=\"").Append(OutlookResponseNamespace).Append("\"><User>");
            Element(sb, "DisplayName", mailbox.DisplayName);
            Element(sb, "LegacyDN", mailbox.LegacyDN);
            // A new DeploymentId is made for every reply, whereas a real server returns the same
            // one for its whole deployment.
            Element(sb, "DeploymentId", Guid.NewGuid().ToString());
            sb.Append("</User><Account>");
            Element(sb, "AccountType", "email");
            Element(sb, "Action", mailbox.Action);
            foreach (Protocol p in mailbox.Protocols)
            {
                sb.Append("<Protocol>");
                Element(sb, "Type", p.Type);
                Element(sb, "Server", p.Server);
                Element(sb, "ServerDN", p.ServerDN);
                Element(sb, "ServerVersion", p.ServerVersion);
                if (p.Port != 0) Element(sb, "Port", p.Port.ToString());
                Element(sb, "SSL", p.SSL);
                Element(sb, "AuthPackage", p.AuthPackage);
                Element(sb, "CertPrincipalName", p.CertPrincipalName);
                Element(sb, "ServerExclusiveConnect", p.ServerExclusiveConnect);
                Element(sb, "PublicFolderServer", p.PublicFolderServer);
                sb.Append("</Protocol>");
            }
            sb.Append("</Account></Response></Autodiscover>");
            return sb.ToString();
        }

        private static string ErrorReply(string code, string message, string address)
        {
            var sb = new StringBuilder();
            sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<Autodiscover xmlns=\"").Append(ResponseNamespace).Append("\"><Response>");
            sb.AppendFormat("<Error Time=\"{0:HH:mm:ss.fffffff}\" Id=\"{1}\">", DateTime.Now, (uint)Environment.TickCount);
            Element(sb, "ErrorCode", code);
            Element(sb, "Message", message);
            Element(sb, "DebugData", address == null ? "" : "No mailbox " + address);
            sb.Append("</Error></Response></Autodiscover>");
            return sb.ToString();
        }

        private static void Element(StringBuilder sb, string name, string value)
        {
            if (value != null) sb.Append('<').Append(name).Append('>').Append(SecurityElement.Escape(value)).Append("</").Append(name).Append('>');
        }

        private static void WriteResponse(Stream stream, string status, string location, string xml)
        {
            byte[] body = Encoding.UTF8.GetBytes(xml ?? "");
            var head = new StringBuilder("HTTP/1.1 " + status + "\r\n");
            if (location != null) head.Append("Location: ").Append(location).Append("\r\n");
            if (xml != null) head.Append("Content-Type: text/xml; charset=utf-8\r\n");
            // Each connection serves one request and is then closed, unlike a server that keeps
            // connections open.
            head.Append("Content-Length: ").Append(body.Length).Append("\r\nConnection: close\r\n\r\n");
            WriteAscii(stream, head.ToString());
            stream.Write(body, 0, body.Length);
            stream.Flush();
        }

        private static void WriteAscii(Stream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        private static string ReadLine(Stream stream)
        {
            var sb = new StringBuilder();
            for (int b = stream.ReadByte(); b != -1 && b != '\n'; b = stream.ReadByte())
            {
                if (b != '\r') sb.Append((char)b);
            }
            return sb.ToString();
        }
    }
}
