using System;
using LannoNex.AdminServer.Brand.Common.CamWrapper;
using LannoNex.AdminServer.Common.ServerInterface;
using Xunit;

namespace LannoNex.Tests.Cam
{
    public class CamConnectTests
    {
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
    }
}
