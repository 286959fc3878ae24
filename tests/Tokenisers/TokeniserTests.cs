/*
 * Tests that the tokeniser expanders replace brace-wrapped token names in resource strings with
 * brand values, and that text without a known token comes back unchanged. They also test that
 * Tokens<T> turns each property into a name and value pair, and that GetTokens merges French
 * resources over neutral ones. The last test changes the thread cultures and restores them in
 * finally, so later tests see the cultures they started with.
 */
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.Serialization;
using System.Threading;
using Config.ConfigTokens;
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
            // A string from the progress TokenisedStrings class is expanded by the admin server
            // expander, so that expander must also resolve this string's tokens.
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

        public class Settings
        {
            /// <summary>
            /// A read-only property still yields a token.
            /// </summary>
            public string Product { get { return "Admin Server"; } }
            public string Modifier { get; set; }
        }

        [Fact]
        public void APropertyHoldingNullGivesAnEmptyToken()
        {
            var tokens = new Tokens<Settings>(new Settings()).GetTokens();

            // The expected array fixes property declaration order, and the null Modifier must give
            // an empty value rather than be skipped.
            Assert.Equal(new[] { "Product=Admin Server", "Modifier=" }, tokens.Select(t => t.TokenName + "=" + t.TokenValue));
        }

        /// <summary>
        /// Arguments alternate name, value; an odd count would index past the end at i + 1.
        /// </summary>
        static void WriteResources(string file, params string[] namesAndValues)
        {
            using (var writer = new ResourceWriter(file))
            {
                for (int i = 0; i < namesAndValues.Length; i += 2) writer.AddResource(namesAndValues[i], namesAndValues[i + 1]);
            }
        }

        // Brand resources translated in part: the French set holds one of the two tokens.
        [Fact]
        public void TokensOnlyInTheNeutralResourcesAreKeptUnderAPartialTranslation()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            WriteResources(Path.Combine(folder, "Brand.resources"), "IDS_TOKEN_COMPANY_NAME", "LannoNex", "IDS_TOKEN_AS_PRODUCT_NAME", "Admin Server");
            WriteResources(Path.Combine(folder, "Brand.fr.resources"), "IDS_TOKEN_AS_PRODUCT_NAME", "Serveur d'administration");
            // A file-based manager looks for Brand.fr.resources for French and falls back to
            // Brand.resources for names that file lacks.
            ResourceManager brand = ResourceManager.CreateFileBasedResourceManager("Brand", folder, null);
            CultureInfo culture = Thread.CurrentThread.CurrentCulture, uiCulture = Thread.CurrentThread.CurrentUICulture;
            // Both cultures are set, since the resource lookup may follow either.
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("fr-FR");
            try
            {
                // No constructor runs, so GetTokens works only from the manager passed in.
                object expander = FormatterServices.GetUninitializedObject(typeof(AdminExpander));
                var tokens = (IDictionary)typeof(AdminExpander).GetMethod("GetTokens", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(expander, new object[] { brand });

                // One token comes from each file: company from neutral, product from French, with
                // braces added around each resource name.
                Assert.Equal(2, tokens.Count);
                Assert.Equal("LannoNex", tokens["{IDS_TOKEN_COMPANY_NAME}"]);
                Assert.Equal("Serveur d'administration", tokens["{IDS_TOKEN_AS_PRODUCT_NAME}"]);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = uiCulture;
                // The resource files are released first so that the recursive delete can remove
                // the folder.
                brand.ReleaseAllResources();
                Directory.Delete(folder, true);
            }
        }
    }
}
