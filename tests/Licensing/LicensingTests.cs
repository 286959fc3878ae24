/*
 * Checks what the licensing library refuses. It covers agent keys checked against brand letters
 * and a CRC, licence files whose checksum does not match, licence keys with an unknown prefix or a
 * bad code, and a dongle wrapper with nothing attached. Each instance creates its own temporary
 * folder in the constructor and deletes it recursively in Dispose. None of the licences here is
 * valid, so every provider test expects IsHealthy to be false and its data members to throw
 * LicensingException.
 */
using System;
using System.IO;
using Valnenix.CLM.CLS;
using Valnenix.CLM.CLS.Exceptions;
using Valnenix.CLM.CLS.Hasp;
using Valnenix.CLM.CLS.Interfaces;
using Valnenix.CLM.SharedTypes.PowerControlsAgents;
using Valnenix.CLM.SharedTypes.Rules;
using Xunit;

namespace LannoNex.Tests.Licensing
{
    public class LicensingTests : IDisposable
    {
        /// <summary>
        /// A random name per instance keeps the files of separate tests apart.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public LicensingTests() { Directory.CreateDirectory(folder); }
        public void Dispose() { Directory.Delete(folder, true); }

        // The agent key LicenseReader itself holds; letters come from the brand, as LicenseReader takes them.
        [Theory]
        [InlineData("AGENT73-45AAHH", null, true)]
        [InlineData("AGENT7345AAHH", null, true)]
        [InlineData("AGENT74-45AAHH", null, false)]
        [InlineData("AGENT73-45AAHH", "PC", false)]
        [InlineData("AGENT73-45AAHHX", null, false)]
        public void AgentKeyIsCheckedByLettersAndCrc(string key, string letters, bool expected)
        {
            bool isValid;
            // Null letters mean the brand's own letters from AgentNameProvider. The cases show
            // that the dash is ignored, that changing one digit or adding a character fails, and
            // that the same key fails with other letters.
            var agent = new Agent(key, letters ?? new AgentNameProvider(null).AgentLetters, out isValid);
            Assert.Equal(expected, isValid);
            // Only a valid key is checked for its AgentID.
            if (expected)
            {
                Assert.Equal(PowerControlsAgent.CsiLicenseServer, agent.AgentID);
            }
        }

        [Fact]
        public void AbsentLicenceFileIsReportedMissing()
        {
            // Called with false and a file path; a path that does not exist gives the state
            // Missing.
            ILicenseDataProvider provider = LicenseDataProviderFactory.GetDataProvider(false, Path.Combine(folder, "absent.ini"), "rule");
            Assert.Equal(LicenseDataProviderState.Missing, provider.Status);
            Assert.False(provider.IsHealthy);
            var error = Assert.Throws<LicensingException>(() => provider.ProductName);
            // ErrorCode is an int, so the enum is cast before the comparison.
            Assert.Equal((int)LicensingErrorCode.MissingLicense, error.ErrorCode);
        }

        [Theory]
        [InlineData("[AUTHENTICATION]\n0000000000000000000000000000000000000000\n")]
        [InlineData("")]
        public void LicenceFileWithoutMatchingChecksumIsRefused(string authentication)
        {
            string path = Path.Combine(folder, "licence.ini");
            // The Product, SLN and Edition sections are always written. The [AUTHENTICATION]
            // section either holds a line that does not match or is left out, and both cases give
            // ChecksumFail.
            File.WriteAllText(path, "[Product]\nProduct=Some Product\n[SLN]\nSLN=1234\n[Edition]\nAAAA\n" + authentication);

            ILicenseDataProvider provider = LicenseDataProviderFactory.GetDataProvider(false, path, "rule");
            Assert.Equal(LicenseDataProviderState.ChecksumFail, provider.Status);
            Assert.False(provider.IsHealthy);
            // Once the checksum has failed, even reading a plain value throws BadLicense.
            var error = Assert.Throws<LicensingException>(() => provider.GetValue("Product", "Product=", false, false));
            Assert.Equal((int)LicensingErrorCode.BadLicense, error.ErrorCode);
        }

        [Theory]
        [InlineData("OTHER-23456789ABCDEFGHJKLMNPQRSTUVWXYZ23456789ABCDEFGHJKLMNPQRSTUVWXYZ23456789ABCDEFGH", LicenseDataProviderState.EncryptionFail)]
        [InlineData("23456789ABCDEFGHJKLMNPQRSTUVWXYZ", LicenseDataProviderState.Bad)]
        [InlineData("PCX-23456789ABCDEFGHJKLMNPQRSTUVWXYZ23456789ABCDEFGHJKLMNPQRSTUVWXYZ23456789ABCDEFGH", LicenseDataProviderState.ChecksumFail)]
        public void LicenceKeyOfUnknownProductOrBadCodeIsRefused(string key, LicenseDataProviderState expected)
        {
            // Only the PCX prefix has a password and flags. An unknown prefix gives
            // EncryptionFail, a key with no prefix gives Bad, and a known prefix with an invalid
            // code gives ChecksumFail.
            var encryption = new EncryptionDictionary { { "PCX", "pass" } };
            var flags = new EnforcementDictionary { { "PCX", Enforcements.IsProduction } };

            ILicenseDataProvider provider = LicenseDataProviderFactory.GetDataProvider(true, key, encryption, flags);
            Assert.Equal(expected, provider.Status);
            Assert.False(provider.IsHealthy);
            // Enforcement throws for each of these unhealthy states.
            Assert.Throws<LicensingException>(() => provider.Enforcement);
        }

        [Theory]
        [InlineData(HaspWrapper.EnforcementType.PowerControls, HaspWrapper.ERR_HASP_MISSING)]
        [InlineData(HaspWrapper.EnforcementType.PowerControlsCls, HaspWrapper.ERR_HASP_MISSING)]
        [InlineData(HaspWrapper.EnforcementType.None, HaspWrapper.ERR_HASP_INVALID)]
        public void DongleIsReportedNotAttached(HaspWrapper.EnforcementType type, int expectedError)
        {
            bool isOkay;
            int errorCode;
            // The constructor reports through out parameters. With no dongle attached, both
            // PowerControls types give ERR_HASP_MISSING and None gives ERR_HASP_INVALID; the using
            // block disposes the wrapper.
            using (var hasp = new HaspWrapper(type, out isOkay, out errorCode))
            {
                Assert.False(isOkay);
                Assert.Equal(expectedError, errorCode);
                string sln;
                // GetSln also fails when no dongle is present.
                Assert.False(hasp.GetSln(out sln));
            }
        }
    }
}
