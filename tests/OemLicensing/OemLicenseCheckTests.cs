/*
 * Tests the OEM licence checks. It covers how OEMCheckInformation picks the brand's checker by a
 * compatibility string in the encryption map, which agents the A51 checker accepts, what the
 * OEMIncludes helpers answer for each checker, and the Allezo path check against a library in the
 * product's folder. NewInformation builds an instance over the temp folder and resets its checker
 * before use. TargetInformationProvider supplies only one licence value and throws for the rest,
 * so any other read fails the test.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using Microsoft.Win32;
using Valnenix.BrandConfig;
using Valnenix.CLM.CLS;
using Valnenix.CLM.CLS.Exceptions;
using Valnenix.CLM.CLS.Interfaces;
using Valnenix.CLM.OCA.A51;
using Valnenix.CLM.OCA.Allezo;
using Valnenix.CLM.SharedTypes.PowerControlsAgents;
using Valnenix.CLM.SharedTypes.Rules;
using Valnenix.CLM.Tokeniser;
using Valnenix.OEM.CLM.OEM;
using Xunit;

namespace LannoNex.Tests.OemLicensing
{
    public class OemLicenseCheckTests
    {
        private static OEMCheckInformation NewInformation(ILicenseDataProvider provider)
        {
            var information = new OEMCheckInformation(null, Path.GetTempPath(), provider);
            information.ResetOEMLicenseChecker();
            return information;
        }

        /// <summary>
        /// The checker selection reads only the map's Product entry.
        /// </summary>
        private static EncryptionDictionary Map(string value)
        {
            var map = new EncryptionDictionary();
            map["Product"] = value;
            return map;
        }

        [Fact]
        public void GetOEMLicenseeReturnsTheBrandsCheckerWhenItsCompatibilityIsInTheMap()
        {
            // The compatibility string sits between other text, so it only needs to be contained
            // in the value.
            var map = Map("Rule" + BrandResourceWrapper.BrandSpecific.Texts.IDS_BRAND_COMPAT_STRINGV + "Product");
            var checker = NewInformation(null).GetOEMLicensee(map);
            // The checker's full type name must equal the one the brand names.
            Assert.Equal(BrandResourceWrapper.BrandSpecific.OemLicenseCheckToApply, checker.GetType().FullName);
        }

        [Theory]
        [InlineData("RuleProduct")]
        [InlineData(null)] // no map at all (the no-licence provider has none)
        public void GetOEMLicenseeRefusesTheCheckerWhenItsCompatibilityIsNotInTheMap(string value)
        {
            var information = NewInformation(null);
            // Both a value without the string and no map at all throw, with error code 11.
            var e = Assert.Throws<LicensingException>(() => information.GetOEMLicensee(value == null ? null : Map(value)));
            Assert.Equal(11, e.ErrorCode);
        }

        [Fact]
        public void A51AcceptsItsFiveAgentsAndNoOther()
        {
            var checker = new A51LicenseChecker();
            // Every PowerControlsAgent value is tried; both sides are sorted, so only the set of
            // five matters, not its order.
            var accepted = Enum.GetValues(typeof(PowerControlsAgent)).Cast<PowerControlsAgent>().Where(checker.IsAValidAgentID);
            Assert.Equal(new[] { PowerControlsAgent.NasAdminAgent, PowerControlsAgent.NasConsoleAgent, PowerControlsAgent.UnitTests,
                PowerControlsAgent.QALicenseAgent, PowerControlsAgent.NotificationCenterAgent }.OrderBy(a => a), accepted.OrderBy(a => a));
        }

        [Fact]
        public void OEMIncludesHelpersAnswerForTheChecker()
        {
            // A51 answers false to all four helpers, and Allezo answers true.
            foreach (var (checker, expected) in new (IOemValidAgentChecker, bool)[] { (new A51LicenseChecker(), false), (new AllezoLicenseChecker(), true) })
            {
                Assert.Equal(expected, OEMCheckInformation.OEMIncludesPCEXAgents(checker));
                Assert.Equal(expected, OEMCheckInformation.OEMIncludesPCSQLAgents(checker));
                Assert.Equal(expected, OEMCheckInformation.OEMIncludesPCSPAgents(checker));
                Assert.Equal(expected, OEMCheckInformation.OEMIncludesPCEWAgents(checker));
            }
        }

        [Fact]
        public void AllezoPathCheckIsRefusedByTheBackupProductsLibrary()
        {
            // The backup product's install folder, as its registry value names it, holding the ko.dll stand-in.
            string productDirectory = Path.Combine(Path.GetTempPath(), "oem-" + Guid.NewGuid().ToString("N"));
            // The library must sit in a tools subfolder of the product folder, and it is copied
            // there from the test assembly's folder.
            Directory.CreateDirectory(Path.Combine(productDirectory, "tools"));
            File.Copy(Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location), "ko.dll"), Path.Combine(productDirectory, "tools", "ko.dll"));
            // The check finds the product folder through SSPRODIR under a key named after this
            // host, in subkey 0.
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Syncsort\BackupExpress\" + Dns.GetHostName() + @"\0"))
            {
                key.SetValue("SSPRODIR", productDirectory);
            }
            try
            {
                string errorMessage;
                // The provider returns this hash for the Target Information License= line.
                var information = NewInformation(new TargetInformationProvider("bWFjaGluZQ!!"));
                Assert.False(new AllezoLicenseChecker().IsAValidOEMPath(information, "source", false, out errorMessage));
                // -5: the library ran and refused the licence's machine hash.
                Assert.Equal(string.Format(Expander.ExpandTokenisedString(
                    BrandResourceWrapper.BrandSpecific.Texts.IDS_BRAND_OEMCHECK_FAIL_SPECIFIC_REASON_CODE), "-5"), errorMessage);
            }
            finally
            {
                // Cleanup runs in finally even if an assertion fails; with false, a missing key
                // does not throw.
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Syncsort", false);
                Directory.Delete(productDirectory, true);
            }
        }

        /// <summary>
        /// The licence data a host hands in: only its [Target Information] License= line is read.
        /// </summary>
        private class TargetInformationProvider : ILicenseDataProvider
        {
            private readonly string myHash;

            public TargetInformationProvider(string hash) { myHash = hash; }

            public string GetValue(string sectionTitle, string valuePrefix, bool decode, bool optional)
            {
                // Both the section title and the prefix must match exactly, and decode and
                // optional are ignored; any other pair gets null.
                return sectionTitle == "Target Information" && valuePrefix == "License=" ? myHash : null;
            }

            /// <summary>
            /// Reporting healthy lets the checker go on to read the value.
            /// </summary>
            public bool IsHealthy { get { return true; } }
            public LicenseDataProviderState Status { get { return LicenseDataProviderState.Healthy; } }
            /// <summary>
            /// Every other member throws NotSupportedException, so an unexpected read fails the
            /// test.
            /// </summary>
            public string Checksum { get { throw new NotSupportedException(); } }
            public ReadOnlyCollection<string> GetSection(string sectionTitle, bool decode) { throw new NotSupportedException(); }
            public ReadOnlyCollection<string> GetSection(string sectionTitle, bool encrypted, bool performValidation) { throw new NotSupportedException(); }
            public Enforcements Enforcement { get { throw new NotSupportedException(); } }
            public EncryptionDictionary EncryptionMap { get { throw new NotSupportedException(); } }
            public ReadOnlyCollection<string> VersionCompatibility { get { throw new NotSupportedException(); } }
            public string ProductName { get { throw new NotSupportedException(); } }
            public string LicenseString { get { throw new NotSupportedException(); } }
            public void Dispose() { }
        }
    }
}
