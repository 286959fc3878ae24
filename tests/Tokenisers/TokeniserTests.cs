using Xunit;
using ClmExpander = Valnenix.CLM.Tokeniser.Expander;
using ClmStrings = Valnenix.CLM.Tokeniser.TokenisedStrings;
using AdminExpander = LannoNex.AdminServer.Common.Tokeniser.Expander;
using AdminStrings = LannoNex.AdminServer.Common.Tokeniser.TokenisedStrings;
using ProgressStrings = Valnenix.AdminServer.Tokeniser.TokenisedStrings;

namespace LannoNex.Tests.Tokenisers
{
    public class TokeniserTests
    {
        [Fact]
        public void LicensingTextGetsTheBrandProductName()
        {
            // No Init call: the first expansion sets the expander up.
            Assert.Equal("Valnenix PowerControls location", ClmExpander.ExpandTokenisedString(ClmStrings.STR_LIC_INFO_EMPTY_LOCATION_CAPTION));
        }

        [Fact]
        public void RegistryRootPathGetsCompanyAndProduct()
        {
            Assert.Equal(@"SOFTWARE\LannoNex\Admin Server\V9.2\", AdminExpander.ExpandTokenisedString(AdminStrings.STR_REG_ROOT_PATH));
        }

        [Fact]
        public void ProgressTextIsExpandedByTheAdminServerExpander()
        {
            Assert.Equal("Are you sure you want to stop connecting to the Admin Server?",
                AdminExpander.ExpandTokenisedString(ProgressStrings.MSG_STOP_ARE_YOU_SURE));
        }

        [Theory]
        [InlineData("Try again")]
        [InlineData("Value {0} of {NOT_A_TOKEN}")]
        public void TextWithoutATokenIsReturnedAsItIs(string text)
        {
            Assert.Equal(text, ClmExpander.ExpandTokenisedString(text));
            Assert.Equal(text, AdminExpander.ExpandTokenisedString(text));
        }
    }
}
