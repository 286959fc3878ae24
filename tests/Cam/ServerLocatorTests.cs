using System;
using System.IO;
using LannoNex.AdminServer.Common.Cam;
using LannoNex.General;
using LannoNex.PCAS.ServerInterface;
using Xunit;

namespace LannoNex.Tests.Cam
{
    /// <summary>
    /// With manage set and no server listed, the locator asks for a server on the console. A port
    /// that is not usable is told and gives no server, so Connect asks again; No gives up.
    /// </summary>
    public class ServerLocatorTests
    {
        [Theory]
        [InlineData("y\nadmin.example\n18090\n", true, "admin.example:18090")]
        [InlineData("y\nadmin.example\n80\n", true, null)]
        [InlineData("y\nadmin.example\nport\n", true, null)]
        [InlineData("n\n", false, null)]
        public void ServerEnteredOnTheConsoleIsChosenAndListedWhenItsPortIsUsable(string answers, bool tryAgain, string expected)
        {
            ALVIRIORegistryManager.Client_ClearServerListFromRegistry();
            TextReader stdin = Console.In;
            Console.SetIn(new StringReader(answers));
            try
            {
                using (ConnectionProgress progress = new ConnectionProgress("", IntPtr.Zero, 3, true))
                {
                    bool automatic = false;
                    ServerInfo chosen;
                    ClientAccessModule cam;
                    bool found = new ServerLocator().GetServerAddress(new ApplicationInfo("Tests", "1.0"), false, false, ref automatic, true,
                                                                      progress, null, null, out chosen, out cam);

                    Assert.Equal(tryAgain, found);
                    Assert.Equal(expected, chosen == null ? null : chosen.AddressAndPort());
                }
                Assert.Equal(expected == null ? new string[0] : new[] { expected },
                             ALVIRIORegistryManager.Client_GetServerListFromRegistry().ConvertAll(s => s.AddressAndPort()).ToArray());
            }
            finally
            {
                Console.SetIn(stdin);
            }
        }
    }
}
