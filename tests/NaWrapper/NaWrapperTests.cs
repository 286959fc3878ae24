using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using FilerStandIn;
using LannoNex.NaWrapper;
using LannoNex.NaWrapper.Asup;
using LannoNex.NaWrapper.Interfaces;
using Xunit;

namespace LannoNex.Tests.NaWrapper
{
    public class NaWrapperTests
    {
        /// <summary>
        /// Listening on port 0 lets the OS choose a free port, which is read back and released for
        /// the Filer to bind.
        /// </summary>
        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private static Filer StartFiler(bool clustered, out string address, params Vserver[] vservers)
        {
            int port = FreePort();
            var filer = new Filer("admin", "secret", clustered, vservers, null);
            filer.Start(port);
            address = "127.0.0.1:" + port;
            return filer;
        }

        [Fact]
        public void DoNaCheck_IsTrueOnlyWhereAFilerRefusesTheEmptyUser()
        {
            string address;
            using (StartFiler(false, out address))
            {
                // DoNaCheck is true against a running Filer.
                Assert.True(NaFacade.DoNaCheck(address));
            }
            // With nothing listening on a free port, DoNaCheck is false.
            Assert.False(NaFacade.DoNaCheck("127.0.0.1:" + FreePort()));
        }

        [Theory]
        [InlineData("secret", true)]
        [InlineData("wrong", false)]
        public void CheckAvailability_AcceptsOnlyTheFilersCredentials(string password, bool expected)
        {
            string address;
            using (StartFiler(false, out address))
            {
                // Only the Filer's own admin and secret pair is accepted.
                Assert.Equal(expected, new NaServerAvailabilityChecker().CheckAvailability(address, "admin", password));
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void IsClustered_ReportsTheFilersMode(bool clustered)
        {
            string address;
            using (StartFiler(clustered, out address))
            {
                // The server comes from the factory with valid credentials, and IsClustered must
                // match the mode the Filer was started in.
                INaServer server = new NaServerFactory().CreateServer(address, "admin", "secret");
                Assert.Equal(clustered, new NaServerInfo().IsClustered(server));
            }
        }

        /// <summary>
        /// The description contains &lt; and &amp;, so the test checks that XML-special characters
        /// arrive as written.
        /// </summary>
        private static AsupLogParams Message()
        {
            return new AsupLogParams
            {
                ComputerName = "pc-1", EventId = 4100, EventSource = "Tests", AppVersion = "9.2",
                Category = "Mail", EventDescription = "a < b & c", LogLevel = LogLevel.Warning, AutoSupport = true
            };
        }

        [Fact]
        public void LogMessage_OnAClusteredFiler_SendsTheFieldsInTheFirstVserver()
        {
            string address;
            using (Filer filer = StartFiler(true, out address, new Vserver("vs1", "u-1"), new Vserver("vs2", "u-2")))
            {
                INaServer server = new NaServerFactory().CreateServer(address, "admin", "secret");
                Assert.True(new AsupSender(new NaServerInfo(), server).LogMessage(Message()));

                // Exactly one message must reach the Filer.
                AsupMessage received = Assert.Single(filer.Received);
                // On a clustered filer, the first vserver, vs1, carries the request.
                Assert.Equal("vs1", received.Vserver);
                // The fields use hyphenated names in this order; LogLevel.Warning is sent as "4"
                // and AutoSupport as "true".
                Assert.Equal(new[]
                {
                    new KeyValuePair<string, string>("computer-name", "pc-1"),
                    new KeyValuePair<string, string>("event-id", "4100"),
                    new KeyValuePair<string, string>("event-source", "Tests"),
                    new KeyValuePair<string, string>("app-version", "9.2"),
                    new KeyValuePair<string, string>("category", "Mail"),
                    new KeyValuePair<string, string>("event-description", "a < b & c"),
                    new KeyValuePair<string, string>("log-level", "4"),
                    new KeyValuePair<string, string>("auto-support", "true"),
                }, received.Fields);
            }
        }

        [Fact]
        public void LogMessage_IsFalseWhenTheFilerRefusesIt()
        {
            // A clustered filer without vservers cannot give the request a vserver context.
            string address;
            // With no vservers given, LogMessage returns false and the Filer records nothing.
            using (Filer filer = StartFiler(true, out address))
            {
                INaServer server = new NaServerFactory().CreateServer(address, "admin", "secret");
                Assert.False(new AsupSender(new NaServerInfo(), server).LogMessage(Message()));
                Assert.Empty(filer.Received);
            }
        }
    }
}
