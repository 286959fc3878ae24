/*
 * Drives the licensing example's jobs that the Licensing tests do not cover. These are the
 * free-mode reader used without a licence, agent lists built through an OEM checker, the licence
 * information dialog and its registry storage, the credentials prompt, and licence ID encryption.
 * Form tests call PlayWhenShown before the blocking ShowDialog or GetCredentials. A timer then
 * finds the visible form, performs the user's actions and clicks the button that closes it.
 * Exceptions raised in the timer are stored in failure and rethrown once the modal call returns,
 * so a failed step closes the form and still fails the test.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Forms;
using LannoNex.Controls;
using LicensingExample;
using Valnenix.BrandConfig;
using Valnenix.CLM.CLS;
using Valnenix.CLM.CLS.Interfaces;
using Valnenix.CLM.CLS.UserControls;
using Valnenix.CLM.OEM;
using Valnenix.CLM.SharedTypes.ApplicationIds;
using Valnenix.CLM.SharedTypes.ApplicationSuiteIds;
using Valnenix.CLM.SharedTypes.PowerControlsAgents;
using Valnenix.CLM.SharedTypes.Rules;
using Valnenix.CLM.Tokeniser;
using Valnenix.OEM.CLM.OEM;
using Xunit;
using ApplicationId = Valnenix.CLM.SharedTypes.ApplicationIds.ApplicationId;

namespace LannoNex.Tests.LicensingJobs
{
    // The jobs of the host program (examples/LicensingExample) whose paths the Licensing tests do not take.
    public class LicensingJobTests
    {
        /// <summary>
        /// Written by the timer callback and read after the modal call returns; each test gets a
        /// new instance, so it starts out null.
        /// </summary>
        Exception failure;

        /// <summary>
        /// Builds a NoLicenseReader for a client whose suite, application and ID are all zero. A
        /// null checker means no OEM checker is consulted.
        /// </summary>
        static NoLicenseReader FreeMode(string nameAndVersion, IOemValidAgentChecker checker = null)
        {
            // The reader's product name comes from nameAndVersion, the last argument.
            var client = new ClientIdentifier((ApplicationSuiteId)0, (ApplicationId)0, 0, "App", "2.1", nameAndVersion);
            return new NoLicenseReader(new AgentNameProvider(null), checker, client);
        }

        [Fact]
        public void FreeModeReportsTheApplicationFromTodayFor30DaysWithoutAgents()
        {
            // With NoLicense and null inputs, the factory returns a healthy NoLicenseDataProvider
            // that has zero enforcements.
            ILicenseDataProvider provider = LicenseDataProviderFactory.GetDataProvider(DataProviderTypes.NoLicense, null, null, null);
            Assert.IsType<NoLicenseDataProvider>(provider);
            Assert.Equal(LicenseDataProviderState.Healthy, provider.Status);
            Assert.Equal((Enforcements)0, provider.Enforcement);

            // Readings taken before and after building the reader bound the start date, which must
            // lie between them.
            DateTime before = DateTime.Now;
            ILicenseReader reader = FreeMode("App\u2122 2.1\u00ae");
            string name;
            DateTime start;
            uint days;
            bool unlimited, isDefault;
            ReadOnlyCollection<string> agents;
            Assert.True(reader.GetProductName(out name));
            // The trademark and registered signs are removed from the name, leaving "App 2.1".
            Assert.Equal("App 2.1", name);
            Assert.True(reader.GetStartDate(out start));
            Assert.InRange(start, before, DateTime.Now);
            Assert.True(reader.GetSubscriptionLength(out days, out unlimited, out isDefault));
            // Free mode gives a 30-day term that is neither unlimited nor the default.
            Assert.Equal(30u, days);
            Assert.False(unlimited || isDefault);
            Assert.True(reader.GetListOfAgents(out agents));
            Assert.Empty(agents);
            // With no agents in the list, even the licence server's key check fails.
            Assert.False(reader.CheckAgentKey(PowerControlsAgent.CsiLicenseServer));
        }

        [Fact]
        public void FreeModeWithTheBrandsOemCheckerListsEachUmbrellaFirstThenItsSubAgentsSortedWithTheirStatus()
        {
            // As the example joins them: the brand's checker, taken with a map that carries its compatibility string.
            var encryption = new EncryptionDictionary { { "Product", "key " + BrandResourceWrapper.BrandSpecific.Texts.IDS_BRAND_COMPAT_STRINGV } };
            var information = new OEMCheckInformation(null, AppDomain.CurrentDomain.BaseDirectory,
                LicenseDataProviderFactory.GetDataProvider(DataProviderTypes.NoLicense, null, null, null));
            // The checker is reset before GetOEMLicensee, as NewInformation also does in the OEM
            // tests.
            information.ResetOEMLicenseChecker();
            var reader = FreeMode("App 2.1", information.GetOEMLicensee(encryption));
            // In free mode every agent is inactive, so each expected name carries the brand's
            // inactive prefix.
            Func<string[], string[]> inactive = names => names.Select(n => BrandResourceWrapper.BrandSpecific.Agents.STR_AGENT_INACTIVE_PREFIX + n).ToArray();

            // Exchange, the umbrella, comes first and its sub-agents follow in alphabetical order.
            Assert.Equal(inactive(new[] { "Exchange", "Ambient", "Crypto", "Cyber", "Cyber Qpe", "Electro", "Generic Signal", "Hep", "Ind", "Ind Qpe",
                "Maint", "Other Interferer", "Phs", "Satcom", "Satcom Qpe", "Sea" }), reader.GetPcexAgentNamesAndStatus());
            Assert.Equal(inactive(new[] { "SharePoint", "Gen Signal Shared", "Hep Shared", "Phase Shifter", "Sea Shared" }), reader.GetPcspAgentNamesAndStatus());
            Assert.Equal(inactive(new[] { "SQL Server" }), reader.GetPcSqlAgentNamesAndStatus());
        }

        [Fact]
        public void LicenceDialogShowsTheRegistryValuesAndStoresLocationAndPathOnOk()
        {
            // A new GUID key per run keeps the stored history and location separate from other
            // runs.
            string key = @"Software\LannoNex\Tests\" + Guid.NewGuid().ToString("N");
            var dialogRegistry = new RegistryService(key);
            var historyRegistry = new RegistryService(key + @"\History");
            // The location's value name is expanded from its token, giving the same name the
            // dialog reads and writes.
            string locationName = Expander.ExpandTokenisedString(TokenisedStrings.STR_REGISTRY_LOCATION_KEY_NAME);
            // The history is seeded with two entries, "0" and "1", and the saved location index is
            // 1.
            historyRegistry.SaveData("0", "/licences/old.ini");
            historyRegistry.SaveData("1", "/licences/older.ini");
            dialogRegistry.SaveData(locationName, 1);
            var model = new LicenseModel(historyRegistry, FreeMode("App 2.1"), new EncryptionDictionary(), new EnforcementDictionary());
            string[] shownHistory = null, shownLocations = null;
            string shownLocation = null, shownProduct = null;
            DialogResult result;
            using (var dialog = new LicenseInformationDialog(dialogRegistry) { ShowLocationDropDown = true })
            {
                dialog.Model = model;
                // The timer is queued first, because ShowDialog blocks until the form closes and
                // the timer ticks in the dialog's message loop.
                PlayWhenShown<LicenseInformationDialog>(form =>
                {
                    ComboBox history = Find<ComboBox>(form, "hddLicenseFileName"), location = Find<ComboBox>(form, "comboBox_Location");
                    shownHistory = history.Items.Cast<string>().ToArray();
                    shownLocations = location.Items.Cast<object>().Select(o => o.ToString()).ToArray();
                    shownLocation = location.Text;
                    shownProduct = Find<Label>(form, "lblAppNameVersion").Text;
                    history.Text = "/licences/new.ini";
                    // The user's choice is a new path and location index 3; clicking btnClose then
                    // returns OK.
                    location.SelectedIndex = 3;
                    Find<Button>(form, "btnClose").PerformClick();
                });
                result = dialog.ShowDialog();
            }
            // A failure inside the timer closed the form early; rethrowing it here turns it into a
            // test failure.
            if (failure != null) throw failure;

            Assert.Equal(DialogResult.OK, result);
            Assert.Equal("App 2.1", shownProduct);
            Assert.Equal(new[] { "/licences/old.ini", "/licences/older.ini" }, shownHistory);
            // Five locations are listed, and the one shown is entry 1, matching the saved index.
            Assert.Equal(5, shownLocations.Length);
            Assert.Equal(shownLocations[1], shownLocation);
            // The selected index 3 is written back under the same value name.
            Assert.Equal(3, dialogRegistry.ReadData<int>(locationName));
            IHistoryComboBoxProvider stored = new HistoryComboProvider(historyRegistry);
            // The new path is placed ahead of the earlier entries.
            Assert.Equal(new[] { "/licences/new.ini", "/licences/old.ini", "/licences/older.ini" }, stored.Strings.Cast<string>());
            // The entered path does not exist, and the model's last status is Missing.
            Assert.Equal(LicenseDataProviderState.Missing, model.LastStatus);
        }

        [Fact]
        public void CredentialsPromptReturnsWhatWasTypedOnOk()
        {
            // These starting values are passed by ref, and on OK they are replaced by the typed
            // text.
            string domain = "CORP", user = "old", password = "";
            PlayWhenShown<FormCredentials>(form =>
            {
                Find<TextBox>(form, "tbxDomain").Text = "BRANCH";
                Find<TextBox>(form, "tbxUserName").Text = "jo.baxter";
                Find<TextBox>(form, "tbxPassword").Text = "typed secret";
                Find<Button>(form, "btnOkay").PerformClick();
            });

            // GetCredentials blocks until the form closes and returns true after btnOkay is
            // clicked.
            bool ok = FormCredentials.GetCredentials(null, "Credentials", ref domain, ref user, ref password);
            if (failure != null) throw failure;
            Assert.True(ok);
            Assert.Equal("BRANCH", domain);
            Assert.Equal("jo.baxter", user);
            Assert.Equal("typed secret", password);
        }

        [Fact]
        public void LicenceIdIsEncryptedWithItsOwnSaltAndIv()
        {
            byte[] id = { 1, 2, 3, 4, 5 };
            // The same ID is encrypted twice by separate instances.
            string first = new LicenseKeyIDCryptor().Encrypt(id), second = new LicenseKeyIDCryptor().Encrypt(id);
            byte[] bytes = Convert.FromBase64String(first);
            // 20 bytes of salt, 16 of IV, then one AES block.
            Assert.Equal(20 + 16 + 16, bytes.Length);
            Assert.NotEqual(first, second);
            // The first 36 bytes are the salt and the IV; because they differ between the two
            // results, each call draws new ones.
            Assert.NotEqual(bytes.Take(36), Convert.FromBase64String(second).Take(36));
        }

        /// <summary>Plays the form once it is shown; a failure is kept and closes the form, so the test ends.</summary>
        void PlayWhenShown<T>(Action<T> play) where T : Form
        {
            // A Windows Forms timer ticks on the UI thread, so it runs inside the modal message
            // loop, checking every 100 ms.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // The Visible filter skips forms that have been created but not yet shown.
                T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (form == null) return;
                // The timer is disposed before the actions run, so the actions run only once.
                timer.Dispose();
                try { play(form); }
                catch (Exception ex)
                {
                    failure = ex;
                    // Closing the form ends the modal call, so the test can go on to rethrow the
                    // failure.
                    form.Close();
                }
            };
            timer.Start();
        }

        static TC Find<TC>(Control parent, string name) where TC : Control
        {
            // Searches all descendant controls. Single throws unless exactly one control has the
            // name, and the cast throws if that control has another type.
            return (TC)parent.Controls.Find(name, true).Single();
        }
    }
}
