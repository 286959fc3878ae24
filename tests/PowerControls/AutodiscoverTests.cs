/*
 * Runs AutodiscoverRequest against a StandInServer, and each test starts and stops its own server.
 * Queries go to the server's URL directly, except the redirect lookups, which reach it as the
 * process-wide default HTTP proxy. The tests cover a successful answer with protocols, the error
 * reply, repeated queries, an answer with no protocols, and the HTTPS redirect.
 */
using System;
using System.IO;
using System.Net;
using System.Xml.Serialization;
using AutodiscoverStandIn;
using LannoNex.PowerControls;
using Xunit;

namespace LannoNex.Tests.PowerControls
{
    /// <summary>LannoNex.PowerControls' Autodiscover client against the stand-in endpoint (stubs/AutodiscoverStandIn), started in-process on a free port.</summary>
    public class AutodiscoverTests : IDisposable
    {
        /// <summary>
        /// Port 0 is passed, and the actual port is read from Port after Start.
        /// </summary>
        private readonly StandInServer myServer = new StandInServer(0);
        private readonly string myUrl;

        public AutodiscoverTests()
        {
            myServer.Start();
            // The URL is built after Start, once the port is known.
            myUrl = "http://127.0.0.1:" + myServer.Port + "/autodiscover/autodiscover.xml";
        }

        public void Dispose()
        {
            myServer.Stop();
        }

        [Fact]
        public void QueryReturnsAccountDataAndProtocols()
        {
            var request = new AutodiscoverRequest();

            Assert.True(request.QueryAutodiscoverUrl(myUrl, "Sam.Ortiz@corp.example"));
            Assert.Equal("Sam Ortiz", request.DisplayName);
            Assert.Equal("settings", request.Action);
            // The three protocols are reached by index: GetServer, GetSSL and GetAuthPackage take
            // the index returned by GetFirstProtocolIndex.
            Assert.Equal(3, request.GetProtocolCount());
            Assert.Equal("mbx02.corp.example", request.GetServer(request.GetFirstProtocolIndex("exch")));
            int expr = request.GetFirstProtocolIndex("EXPR");
            Assert.Equal("mail.corp.example", request.GetServer(expr));
            Assert.Equal("On", request.GetSSL(expr));
            Assert.Equal("Ntlm", request.GetAuthPackage(expr));
            // After the EXPR search, GetNextProtocolIndex gives -1 because no further protocol
            // matches.
            Assert.Equal(-1, request.GetNextProtocolIndex());
            Assert.False(request.IsErrorResponseReturned());
            Assert.Equal(0, request.ErrorCode);
        }

        [Fact]
        public void UnknownAddressGetsTheErrorReply()
        {
            var request = new AutodiscoverRequest();

            Assert.False(request.QueryAutodiscoverUrl(myUrl, "nobody@corp.example"));
            Assert.True(request.IsErrorResponseReturned());
            // The error reply sets error code 600 and leaves no display name and no protocols.
            Assert.Equal(600, request.ErrorCode);
            Assert.Null(request.DisplayName);
            Assert.Equal(0, request.GetProtocolCount());
        }

        [Fact]
        public void RepeatedQueriesToOneEndpointAreAllAnswered()
        {
            // Each of the four queries uses a new request against the same server, and every one
            // must succeed.
            for (int i = 0; i < 4; i++)
            {
                Assert.True(new AutodiscoverRequest().QueryAutodiscoverUrl(myUrl, "lee.chan@branch.example"), "query " + i);
            }
        }

        // A redirect-address answer: the Account holds an Action and a RedirectAddr and no Protocol.
        [Fact]
        public void AnswerWithoutProtocolsHasNoProtocolIndex()
        {
            const string answer = "<Autodiscover xmlns=\"http://schemas.microsoft.com/exchange/autodiscover/responseschema/2006\">"
                + "<Response xmlns=\"http://schemas.microsoft.com/exchange/autodiscover/outlook/responseschema/2006a\"><Account>"
                + "<AccountType>email</AccountType><Action>redirectAddr</Action><RedirectAddr>jo.baxter@branch.example</RedirectAddr>"
                + "</Account></Response></Autodiscover>";
            var request = new AutodiscoverRequest();
            // responseXml is filled straight from the deserialized XML, so the accessors run on an
            // answer without going through HTTP.
            request.responseXml = (Autodiscover.AutodiscoverResponseXml)new XmlSerializer(typeof(Autodiscover.AutodiscoverResponseXml))
                .Deserialize(new StringReader(answer));

            Assert.Equal("jo.baxter@branch.example", request.RedirectAddr);
            Assert.Equal(0, request.GetProtocolCount());
            // With no Protocol elements, both the first and the next index are -1.
            Assert.Equal(-1, request.GetFirstProtocolIndex("EXCH"));
            Assert.Equal(-1, request.GetNextProtocolIndex());
        }

        // The probe asks for http://autodiscover.<domain>/... on port 80; the run points it at the stand-in as the
        // default HTTP proxy, the setting LannoNex.PowerControls' request leaves to its caller.
        [Theory]
        [InlineData("jo.baxter@corp.example", "https://autodiscover.corp.example/autodiscover/autodiscover.xml")]
        [InlineData("jo.baxter@elsewhere.example", null)]
        public void QueryRedirectUrlReturnsTheHttpsRedirect(string address, string expected)
        {
            // DefaultWebProxy is shared by the whole process, so it is saved and restored in
            // finally.
            IWebProxy saved = WebRequest.DefaultWebProxy;
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", myServer.Port);
            try
            {
                // For the second domain the server gives no redirect, and the result is null.
                Assert.Equal(expected, new AutodiscoverRequest().QueryRedirectUrl(address, null));
            }
            finally
            {
                WebRequest.DefaultWebProxy = saved;
            }
        }

        [Fact]
        public void RepeatedRedirectLookupsAreAllAnswered()
        {
            IWebProxy saved = WebRequest.DefaultWebProxy;
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", myServer.Port);
            try
            {
                // Four lookups in a row must each return a redirect.
                for (int i = 0; i < 4; i++)
                {
                    Assert.NotNull(new AutodiscoverRequest().QueryRedirectUrl("lee.chan@branch.example", null));
                }
            }
            finally
            {
                WebRequest.DefaultWebProxy = saved;
            }
        }
    }
}
