/*
 * Runs Logger and ValnenixLogTraceListener the way a program does: the listener and trace switch
 * come from a config file, not from code. RunInDomain writes that config to a temp file, starts an
 * AppDomain that uses it with the test assembly's folder as its base, runs a static job there and
 * always unloads the domain. The tests then read the dated log file from outside. Two tests
 * instead copy an example program, give it the same config with no log folder set, and run it as a
 * separate process under mono.
 */
using System;
using System.Diagnostics;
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
  <appSettings>{0}</appSettings>
  <system.diagnostics>
    <switches><add name=""LannoNex.Diagnostics.TraceLevel"" value=""4"" /></switches>
    <trace><listeners>
      <add name=""file"" type=""LannoNex.Diagnostics.ValnenixLogTraceListener, LannoNex.Diagnostics"" initializeData=""TraceTest"" />
    </listeners></trace>
  </system.diagnostics>
</configuration>";
        /// <summary>
        /// Filled into Config's appSettings slot. Passing "" instead leaves appSettings empty, so
        /// no override folder is set.
        /// </summary>
        const string OverrideDirectory = @"<add key=""LogfileOverrideDirectory"" value=""{0}"" />";

        static void TraceSomeLines()
        {
            // The test expects five lines from these calls: begin, the argument lines, the failure
            // at index 3 and the end. Close runs before the domain unloads, so everything is
            // written out.
            Logger.MethodStart("Job", 26, "two");
            Logger.Fail("went wrong", true);
            Logger.MethodEnd("Job");
            Logger.Close();
        }

        [Fact]
        public void TracedLinesLandInTheLogFileOfTheConfiguredFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "logs");
            RunInDomain(folder, TraceSomeLines);

            // The expected name is the listener's initializeData, an underscore, today's date as
            // yyyyMMdd, then .txt.
            string log = File.ReadAllText(Path.Combine(folder, "TraceTest_" + DateTime.Now.ToString("yyyyMMdd") + ".txt"));
            // Splitting on CRLF with empty entries removed leaves one entry per traced line.
            string[] lines = log.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(5, lines.Length);
            Assert.EndsWith("\tBegin method: 'Job'", lines[0]);
            Assert.EndsWith("\tArgument 1: Type='System.Int32' - Value='26'", lines[1]);
            Assert.Contains("\tFAILURE::went wrong Detail: ", lines[3]);
            Assert.EndsWith("\tEnd method: 'Job'", lines[4]);
        }

        static void RunInDomain(string folder, CrossAppDomainDelegate job)
        {
            string configFile = Path.GetTempFileName();
            File.WriteAllText(configFile, string.Format(Config, string.Format(OverrideDirectory, folder)));
            AppDomainSetup setup = new AppDomainSetup();
            setup.ApplicationBase = Path.GetDirectoryName(typeof(LoggerTests).Assembly.Location);
            setup.ConfigurationFile = configFile;
            AppDomain domain = AppDomain.CreateDomain("logger", null, setup);
            // The jobs are static methods, so the delegate passed into the other domain carries no
            // test instance.
            try { domain.DoCallBack(job); }
            finally { AppDomain.Unload(domain); }
        }

        static void CloseTheFirstOfTwoListeners()
        {
            // Both listeners live in the same domain. Closing the first must not stop the second
            // from writing its own file.
            var first = new ValnenixLogTraceListener("First");
            var second = new ValnenixLogTraceListener("Second");
            first.Close();
            second.WriteLine("second still open");
            second.Close();
        }

        [Fact]
        public void ClosingOneListenerLeavesAnotherWriting()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            RunInDomain(folder, CloseTheFirstOfTwoListeners);

            Assert.EndsWith("\tsecond still open\r\n", File.ReadAllText(Path.Combine(folder, "Second_" + DateTime.Now.ToString("yyyyMMdd") + ".txt")));
        }

        static void WriteThroughAListener()
        {
            var listener = new ValnenixLogTraceListener("TraceTest");
            listener.WriteLine("nowhere to go");
            listener.Close();
        }

        // The log folder cannot be made (a file stands in its path) and the event log cannot be written to either:
        // the listener goes on without a log.
        [Fact]
        public void AnEventLogThatCannotBeWrittenDoesNotStopTheListener()
        {
            // blocker is a file, so neither blocker/logs nor blocker/eventlog can be created as a
            // folder. The variable is set before the domain starts and restored in finally. The
            // test passes if no exception comes out of DoCallBack.
            string blocker = Path.GetTempFileName();
            string saved = Environment.GetEnvironmentVariable("MONO_EVENTLOG_TYPE");
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(blocker, "eventlog"));
            try { RunInDomain(Path.Combine(blocker, "logs"), WriteThroughAListener); }
            finally { Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", saved); }
        }

        // A program that traces and ends without closing the listener: the Autodiscover example, run from a copy of
        // its folder with the listener in its config and no log folder set. Returns whether it ended by itself.
        static bool RunProgramWithTheListener(string folder)
        {
            // Climbs four folders from the test assembly to the example's build output, so it
            // depends on the repository layout.
            string example = Path.Combine(Path.GetDirectoryName(typeof(LoggerTests).Assembly.Location),
                "..", "..", "..", "..", "examples", "AutodiscoverExample", "bin", "Debug", "net48");
            Directory.CreateDirectory(folder);
            foreach (string file in Directory.GetFiles(example))
            {
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            }
            // An empty appSettings slot means no LogfileOverrideDirectory, so the log has to end
            // up next to the copied program.
            File.WriteAllText(Path.Combine(folder, "AutodiscoverExample.exe.config"), string.Format(Config, ""));
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(folder, "AutodiscoverExample.exe") + "\" http://127.0.0.1:1/autodiscover/autodiscover.xml nobody@corp.example");
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            using (Process program = Process.Start(start))
            {
                // The program gets 30 s. If it has not ended by then it is killed, and false
                // reports that it did not end by itself.
                if (program.WaitForExit(30000)) return true;
                program.Kill();
                return false;
            }
        }

        [Fact]
        public void AProgramThatNeverClosesTheListenerEnds()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Assert.True(RunProgramWithTheListener(folder));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void WithNoLogFolderSetTheLogIsInTheProgramFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // Whether the program ended is not checked here; only the log file it leaves behind
            // is.
            RunProgramWithTheListener(folder);

            Assert.True(File.Exists(Path.Combine(folder, "TraceTest_" + DateTime.Now.ToString("yyyyMMdd") + ".txt")));
            Directory.Delete(folder, true);
        }
    }
}
