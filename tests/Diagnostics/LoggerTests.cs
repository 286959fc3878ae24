using System;
using System.IO;
using LannoNex.Diagnostics;
using Xunit;

namespace LannoNex.Tests.Diagnostics
{
    public class LoggerTests
    {
        // The listener and trace switch come from the application's config file, as in a program
        // that uses Logger; a separate AppDomain gets a config file of its own.
        const string Config = @"<?xml version=""1.0""?>
<configuration>
  <appSettings><add key=""LogfileOverrideDirectory"" value=""{0}"" /></appSettings>
  <system.diagnostics>
    <switches><add name=""LannoNex.Diagnostics.TraceLevel"" value=""4"" /></switches>
    <trace><listeners>
      <add name=""file"" type=""LannoNex.Diagnostics.ValnenixLogTraceListener, LannoNex.Diagnostics"" initializeData=""TraceTest"" />
    </listeners></trace>
  </system.diagnostics>
</configuration>";

        static void TraceSomeLines()
        {
            Logger.MethodStart("Job", 26, "two");
            Logger.Fail("went wrong", true);
            Logger.MethodEnd("Job");
            Logger.Close();
        }

        [Fact]
        public void TracedLinesLandInTheLogFileOfTheConfiguredFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "logs");
            string configFile = Path.GetTempFileName();
            File.WriteAllText(configFile, string.Format(Config, folder));
            AppDomainSetup setup = new AppDomainSetup();
            setup.ApplicationBase = Path.GetDirectoryName(GetType().Assembly.Location);
            setup.ConfigurationFile = configFile;
            AppDomain domain = AppDomain.CreateDomain("logger", null, setup);
            try { domain.DoCallBack(TraceSomeLines); }
            finally { AppDomain.Unload(domain); }

            string log = File.ReadAllText(Path.Combine(folder, "TraceTest_" + DateTime.Now.ToString("yyyyMMdd") + ".txt"));
            string[] lines = log.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(5, lines.Length);
            Assert.EndsWith("\tBegin method: 'Job'", lines[0]);
            Assert.EndsWith("\tArgument 1: Type='System.Int32' - Value='26'", lines[1]);
            Assert.Contains("\tFAILURE::went wrong Detail: ", lines[3]);
            Assert.EndsWith("\tEnd method: 'Job'", lines[4]);
        }
    }
}
