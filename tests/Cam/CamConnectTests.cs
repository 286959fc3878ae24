/*
 * These tests check that connecting to the client access module fails quietly: Connect returns
 * false for a server string it cannot read, and after a connect to an address where nothing
 * answers, Connected stays false.
 */
using System;
using LannoNex.AdminServer.Brand.Common.CamWrapper;
using LannoNex.AdminServer.Common.ServerInterface;
using Xunit;

namespace LannoNex.Tests.Cam
{
    public class CamConnectTests
    {
        /// <summary>
        /// The first string lacks the bracketed fields and the second holds port 70000, above the
        /// highest TCP port 65535.
        /// </summary>
        [Theory]
        [InlineData("Address=admin.example;Port=18087")]
        [InlineData("[Address=admin.example];[Port=70000]")]
        public void ConnectWithAMalformedServerStringReturnsFalse(string server)
        {
            IKOAS_CamCom cam = new ClientAccessModuleComWrapper();
            bool automatic = false;

            Assert.False(cam.Connect("Tests", "1.0", "", IntPtr.Zero, false, true, server, ref automatic));
            cam.Dispose();
        }

        [Fact]
        public void ModuleIsNotConnectedAfterAFailedConnect()
        {
            LannoNex.AdminServer.Common.Cam.ClientAccessModule cam = new LannoNex.AdminServer.Common.Cam.ClientAccessModule();
            LannoNex.PCAS.ServerInterface.ServerInfo server =
                new LannoNex.PCAS.ServerInterface.ServerInfo("127.0.0.1", 18087, LannoNex.PCAS.ServerInterface.ServerInfo.ServerLocationSource.Unknown);
            bool automatic = false;
            // Nothing answers there. Under Mono the first attempt stops at the secure channel and a
            // later one at WindowsIdentity.User, after the module has taken its services provider.
            for (int attempt = 0; attempt < 2; attempt++)
            {
                try
                {
                    Assert.False(cam.Connect(new LannoNex.General.ApplicationInfo("Tests", "1.0"), "", IntPtr.Zero, false, false, true, server, ref automatic));
                }
                catch (System.Runtime.Remoting.RemotingException) { }
                catch (NotImplementedException) { }
            }

            // Whichever way each attempt ended, the module must not count itself as connected.
            Assert.False(cam.Connected);
            cam.Dispose();
        }
    }
}
