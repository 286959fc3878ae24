/*
 * Exercises the InstallerWidget program's Main through reflection, giving it an OEM ID and an
 * install folder and then inspecting the registry. Each test seeds keys under the .DEFAULT user
 * hive, runs Main with console output captured, and then checks what reached LocalMachine and what
 * stayed behind. xUnit builds a new instance for every test, so Dispose runs after each one and
 * removes both vendor trees from both hives. Tests therefore never see keys left by an earlier
 * test.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using Xunit;

namespace LannoNex.Tests.InstallerWidget
{
    // test.sh points MONO_REGISTRY_PATH at a temporary folder, so these keys live in files there.
    public class InstallerWidgetTests : IDisposable
    {
        /// <summary>
        /// Finds the non-public static Main by name and invokes it with the arguments as one string
        /// array. It returns everything Main wrote to Console.Out; an exception thrown inside Main
        /// reaches the caller wrapped in a TargetInvocationException.
        /// </summary>
        static string RunMain(params string[] args)
        {
            MethodInfo main = Assembly.Load("InstallerWidget").GetType("InstallerWidget.Program")
                .GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            // Console.Out is shared by the whole process, so the old writer is kept and restored
            // in the finally block even if Main throws.
            TextWriter old = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            // Wrapping args in an object array passes the whole array as Main's single parameter,
            // rather than spreading its strings over several parameters.
            try { main.Invoke(null, new object[] { args }); }
            finally { Console.SetOut(old); }
            return output.ToString();
        }

        public void Dispose()
        {
            foreach (string vendor in new[] { "NetApp", "IBM" })
            {
                // With false, DeleteSubKeyTree does not throw when the key is absent, so cleanup
                // also works after tests that created nothing.
                Registry.Users.DeleteSubKeyTree(@".DEFAULT\Software\" + vendor, false);
                Registry.LocalMachine.DeleteSubKeyTree(@"Software\" + vendor, false);
            }
        }

        [Theory]
        [InlineData("netapp", "NetApp")]
        [InlineData("IBM", "IBM")]
        public void MovesSettingsToLocalMachineAndAddsThePlugin(string oemId, string vendor)
        {
            // The values go under .DEFAULT; after the run the same subtree is expected under
            // LocalMachine\Software\<vendor>\SMAS.
            string defaultPath = @".DEFAULT\Software\" + vendor + @"\SMAS";
            using (RegistryKey seed = Registry.Users.CreateSubKey(defaultPath))
            {
                seed.SetValue("Name", "Server One");
                // A DWord value, a MultiString value and a subkey show that the move keeps value
                // kinds and recurses into subkeys.
                seed.SetValue("Port", 4040, RegistryValueKind.DWord);
                seed.SetValue("Hosts", new[] { "a", "b" }, RegistryValueKind.MultiString);
                using (RegistryKey sub = seed.CreateSubKey("Servers"))
                {
                    sub.SetValue("Last", "host1");
                }
            }

            // The folder is padded with spaces, and the expected plugin path has none, so the
            // folder is trimmed; the lower-case OEM ID in the first case still lands under the
            // capitalised vendor key.
            RunMain(oemId, " /opt/smas ");

            using (RegistryKey moved = Registry.LocalMachine.OpenSubKey(@"Software\" + vendor + @"\SMAS"))
            {
                // The folder and the executable name are joined with a backslash, and each of the
                // four fields is wrapped in parentheses and separated by semicolons.
                Assert.Equal("(/opt/smas\\AdminServer.Plugins.ApplicationSettings.exe);(Settings Repository);(Settings Repository);(False)",
                    moved.OpenSubKey("Plugins").GetValue("Plugin 0"));
                Assert.Equal("Server One", moved.GetValue("Name"));
                Assert.Equal(RegistryValueKind.DWord, moved.GetValueKind("Port"));
                Assert.Equal(4040, moved.GetValue("Port"));
                Assert.Equal(RegistryValueKind.MultiString, moved.GetValueKind("Hosts"));
                Assert.Equal(new[] { "a", "b" }, (string[])moved.GetValue("Hosts"));
                Assert.Equal("host1", moved.OpenSubKey("Servers").GetValue("Last"));
            }
            // After a successful copy, the source key is removed.
            Assert.Null(Registry.Users.OpenSubKey(defaultPath));
        }

        // A nested key whose copy fails: under Mono the registry is a folder tree, and a file where the machine-wide
        // copy of Servers\Deep would go makes its creation fail, as access denied does on Windows.
        [Fact]
        public void AFailedCopyOfANestedKeyKeepsTheSource()
        {
            // Deep sits two levels below SMAS, so the failure happens partway through a recursive
            // copy.
            string defaultPath = @".DEFAULT\Software\NetApp\SMAS\Servers\Deep";
            using (RegistryKey seed = Registry.Users.CreateSubKey(defaultPath))
            {
                seed.SetValue("Last", "host1");
            }
            // In Mono's file-backed registry, keys are lower-cased folders, so this is the folder
            // of the LocalMachine copy of Servers.
            string blocked = Path.Combine(Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH"), "LocalMachine", "software", "netapp", "smas", "servers");
            Directory.CreateDirectory(blocked);
            // An empty file named deep takes the place where the Deep key's folder would be
            // created.
            File.WriteAllText(Path.Combine(blocked, "deep"), "");
            try
            {
                RunMain("netapp", "/opt/smas");
            }
            finally
            {
                // Removing the blocking file lets Dispose delete the LocalMachine tree afterwards.
                File.Delete(Path.Combine(blocked, "deep"));
            }

            // Because one nested key failed to copy, the whole source subtree must still be there
            // with its value.
            using (RegistryKey kept = Registry.Users.OpenSubKey(defaultPath))
            {
                Assert.NotNull(kept);
                Assert.Equal("host1", kept.GetValue("Last"));
            }
        }

        [Fact]
        public void RefusesABadOemIdOrArgumentCount()
        {
            // An unknown OEM ID is rejected with a message, and neither hive gains a vendor key.
            Assert.Contains("Bad OEM ID.", RunMain("acme", "/opt/smas"));
            Assert.Null(Registry.Users.OpenSubKey(@".DEFAULT\Software\NetApp"));
            Assert.Null(Registry.LocalMachine.OpenSubKey(@"Software\NetApp"));

            // The folder split into two arguments gives three arguments in total, which is
            // refused; only the start of the output is checked.
            Assert.StartsWith("Bad command line. Needs OEM ID and installation folder.", RunMain("netapp", "/opt/my", "folder"));
        }
    }
}
