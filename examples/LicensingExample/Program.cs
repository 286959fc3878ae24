// Example: plays the host program of the licensing parts (Valnenix.CLM.CLS and the parts it needs). It hands in what a host hands
// in - the licence dialog's model and the registry service (Host.cs) - and runs each licensing job; each one reaches
// the licence checks and stops there (refused, or free mode). No licence file, key or dongle data that passes is made.
// It also does the host's part for the OEM checks (LannoNex.CLM.Core, Valnenix.OEM.CLM.OEM, Valnenix.CLM.OCA): it takes the brand's OEM checker through
// OEMCheckInformation and hands it to each reader, then prints the agents with their status and the checker's answers.
// `--auto` fills in the licence dialog and the credentials prompt by itself; before pressing OK it prints
// "SHOT <name>" and waits 2 s, so a script can take a screenshot.
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LannoNex.Controls.Licensing;
using LannoNex.CLM.Core;
using Valnenix.BrandConfig;
using Valnenix.CLM.CLS;
using Valnenix.CLM.CLS.Exceptions;
using Valnenix.CLM.CLS.Hasp;
using Valnenix.CLM.CLS.Interfaces;
using Valnenix.CLM.CLS.UserControls;
using Valnenix.CLM.OEM;
using Valnenix.CLM.SharedTypes.ApplicationIds;
using Valnenix.CLM.SharedTypes.ApplicationSuiteIds;
using Valnenix.CLM.SharedTypes.Rules;
using Valnenix.CLM.Tokeniser;
using Valnenix.OEM.CLM.OEM;
using ApplicationId = Valnenix.CLM.SharedTypes.ApplicationIds.ApplicationId;

namespace LicensingExample
{
    /// <summary>
    /// Main runs every step through Job, which prints either the step's text or the exception, so
    /// one failing step does not stop the ones after it.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The licence dialog keeps its location choice under this key, and the licence model keeps
        /// the path history under its LicencePathHistory subkey (see LicenceDialog).
        /// </summary>
        public const string RegistryKeyPath = @"Software\LannoNex\LicensingExample";
        public const string Product = "Valnenix PowerControls";
        /// <summary>
        /// Set by Job when any step throws; Main returns 1 when it is set and 0 otherwise.
        /// </summary>
        private static bool failed;

        [STAThread]
        public static int Main(string[] args)
        {
            // Without --auto the two dialogs at the end wait for a person to close them.
            bool auto = args.Contains("--auto");
            // Directory.CreateDirectory does nothing when the folder exists, so repeated runs
            // reuse it and rewrite the INI file each time.
            string folder = Path.Combine(Path.GetTempPath(), "LicensingExample");
            Directory.CreateDirectory(folder);
            // The host's map of product name to pass key and the edition flags it accepts; its pass key carries the
            // compatibility string of the brand's OEM checker.
            var encryption = new EncryptionDictionary { { Product, "example pass key " + BrandResourceWrapper.BrandSpecific.Texts.IDS_BRAND_COMPAT_STRINGV } };
            // Both maps are keyed by the same Product name, and every provider and reader below is
            // handed this pair.
            var flags = new EnforcementDictionary { { Product, Enforcements.IsProduction | Enforcements.Mailboxes } };
            // An INI file with the product, SLN and AUTHENTICATION sections, naming the Product
            // above, so the reader gets a well-formed file for a known product and reaches its
            // checksum test.
            string badChecksum = Path.Combine(folder, "bad-checksum.ini");
            File.WriteAllText(badChecksum, "[Product]\nProduct=" + Product + "\n[SLN]\nSLN=EXAMPLE-0001\n[AUTHENTICATION]\n"
                + new string('0', 40) + "\n");

            // Provider builds each data provider through the factory, prints its concrete type,
            // Status and IsHealthy, and disposes it at once.
            Job("INI licence file, missing", () => Provider(DataProviderTypes.IniFile, Path.Combine(folder, "absent.ini"), encryption, flags));
            Job("INI licence file, bad checksum", () => Provider(DataProviderTypes.IniFile, badChecksum, encryption, flags));
            Job("licence key, unknown product", () => Provider(DataProviderTypes.Key, "OTHER-23456789ABCDEFGHJKLMNPQRSTUVWXYZ", encryption, flags));

            // Both ids are cast from 0 and the third argument is 0; the last text is the display
            // name with a trademark sign.
            var clientIdentifier = new ClientIdentifier((ApplicationSuiteId)0, (ApplicationId)0, 0, "Licensing Example", "1.0",
                "Licensing Example\u2122 1.0");
            // The brand's OEM checker, refused for a map whose pass keys do not carry its compatibility string. There is
            // no main window, so none is handed in.
            var oemInformation = new OEMCheckInformation(null, AppDomain.CurrentDomain.BaseDirectory,
                LicenseDataProviderFactory.GetDataProvider(DataProviderTypes.NoLicense, null, null, null));
            // A LicensingException is caught here and returned as text, so the expected refusal
            // prints its error code and message without setting failed; any other exception still
            // reaches Job.
            Job("OEM checker, map without the compatibility string", () =>
            {
                try
                {
                    return "returned " + oemInformation.GetOEMLicensee(new EncryptionDictionary { { Product, "example pass key" } });
                }
                catch (LicensingException e)
                {
                    return "refused, " + e.ErrorCode + " " + e.Message;
                }
            });
            // checker is assigned inside the lambda, and Job runs the lambda at once, so it holds
            // the answer before the readers below are built; if that call throws, checker stays
            // null and every reader gets null.
            IOEMLicenseChecker checker = null;
            Job("OEM checker, map with the compatibility string", () => "returned " + (checker = oemInformation.GetOEMLicensee(encryption)));
            var agentNames = new AgentNameProvider(encryption);
            ILicenseReader freeMode = new NoLicenseReader(agentNames, checker, clientIdentifier);
            ReaderJobs("free mode", freeMode, oemInformation, checker);
            // Each tuple repeats one of the three provider steps above, now building a reader on
            // the provider and running the agent and checker steps against it.
            foreach (var (type, licence, name) in new[] { (DataProviderTypes.IniFile, Path.Combine(folder, "absent.ini"), "INI licence file, missing"),
                (DataProviderTypes.IniFile, badChecksum, "INI licence file, bad checksum"),
                (DataProviderTypes.Key, "OTHER-23456789ABCDEFGHJKLMNPQRSTUVWXYZ", "licence key, unknown product") })
            {
                ILicenseDataProvider provider = LicenseDataProviderFactory.GetDataProvider(type, licence, encryption, flags);
                // The last argument is true only for the licence-key provider; the using block
                // disposes the reader after its steps have printed.
                using (ILicenseReader reader = LicenseReaderFactory.GetLicenseReader(provider, agentNames, checker, type == DataProviderTypes.Key))
                {
                    // A fresh OEMCheckInformation around this provider makes the checker's answers
                    // refer to this licence rather than to free mode.
                    ReaderJobs(name, reader, new OEMCheckInformation(null, AppDomain.CurrentDomain.BaseDirectory, provider), checker);
                }
            }
            // The NoLicense provider is built only so its type and Status can be printed; the
            // product, start date, length and agents all come from the freeMode reader.
            Job("free mode", () =>
            {
                ILicenseDataProvider provider = LicenseDataProviderFactory.GetDataProvider(DataProviderTypes.NoLicense, null, null, null);
                string product;
                DateTime start;
                uint days;
                bool unlimited, isDefault;
                ReadOnlyCollection<string> agents;
                freeMode.GetProductName(out product);
                freeMode.GetStartDate(out start);
                freeMode.GetSubscriptionLength(out days, out unlimited, out isDefault);
                freeMode.GetListOfAgents(out agents);
                return provider.GetType().Name + " " + provider.Status + ", product '" + product + "', start " + start.ToString("yyyy-MM-dd HH:mm")
                    + ", " + days + " days, unlimited " + unlimited + ", " + agents.Count + " agents";
            });
            Job("agent key", () =>
            {
                // The agent letters come from a provider built on the same encryption map, so the
                // keys are checked against the letters this host would use.
                string letters = new AgentNameProvider(encryption).AgentLetters;
                bool valid, changedValid;
                // The two keys differ in one digit only, so the second validity flag shows whether
                // the check notices a one-character change.
                Agent agent = new Agent("AGENT73-45AAHH", letters, out valid);
                new Agent("AGENT74-45AAHH", letters, out changedValid);
                return "AGENT73-45AAHH valid " + valid + " (" + agent.AgentID + "), AGENT74-45AAHH valid " + changedValid;
            });
            Job("dongle", () =>
            {
                bool isOkay;
                int errorCode;
                // The constructor reports through its out parameters; the using block disposes the
                // wrapper after the result is built, and "(no dongle)" is added only when the
                // error code equals ERR_HASP_MISSING.
                using (new HaspWrapper(HaspWrapper.EnforcementType.PowerControls, out isOkay, out errorCode))
                {
                    return "okay " + isOkay + ", error " + errorCode + (errorCode == HaspWrapper.ERR_HASP_MISSING ? " (no dongle)" : "");
                }
            });
            Job("licence ID encryption", () =>
            {
                byte[] id = { 0x4c, 0x4e, 0x01, 0x02, 0x03 };
                // The printed length is that of the bytes decoded from the Base64 text; encrypting
                // the same id a second time and comparing shows whether each call gives a
                // different text (True) or the same one.
                string once = new LicenseKeyIDCryptor().Encrypt(id);
                return once + " (" + Convert.FromBase64String(once).Length + " bytes: salt, IV, one AES block; again gives another text: "
                    + (once != new LicenseKeyIDCryptor().Encrypt(id)) + ")";
            });

            // Visual styles are turned on before either dialog is created, so their controls are
            // drawn with them.
            Application.EnableVisualStyles();
            Job("licence information dialog", () => LicenceDialog(auto, freeMode, encryption, flags, badChecksum));
            Job("credentials prompt", () =>
            {
                // The three strings go in by ref, so GetCredentials can overwrite them; only the
                // password's length is printed, never its text.
                string domain = "CORP", user = "", password = "";
                if (auto)
                {
                    // The timer is set up before GetCredentials, which blocks; its ticks then run
                    // on the modal dialog's message loop while the dialog is open.
                    PlayWhenShown<FormCredentials>("credentials-prompt", "btnOkay", form =>
                    {
                        Find<TextBox>(form, "tbxUserName").Text = "jo.baxter";
                        Find<TextBox>(form, "tbxPassword").Text = "typed secret";
                    });
                }
                bool ok = FormCredentials.GetCredentials(null, "Credentials for the licence path", ref domain, ref user, ref password);
                return "OK " + ok + ", domain '" + domain + "', user '" + user + "', password of " + password.Length + " characters";
            });
            // 1 when any step above threw, 0 otherwise.
            return failed ? 1 : 0;
        }

        /// <summary>Prints the reader's agents with their status and the OEM checker's answers for the reader's licence.</summary>
        private static void ReaderJobs(string name, ILicenseReader reader, IOEMCheckInformation information, IOEMLicenseChecker checker)
        {
            // Each agent list and the checker questions are separate steps, so a throwing call
            // fails only its own line.
            Job(name + ", Exchange agents", () => string.Join(", ", reader.GetPcexAgentNamesAndStatus()));
            Job(name + ", SharePoint agents", () => string.Join(", ", reader.GetPcspAgentNamesAndStatus()));
            Job(name + ", SQL agents", () => string.Join(", ", reader.GetPcSqlAgentNamesAndStatus()));
            Job(name + ", OEM checker", () =>
            {
                string runMessage, pathMessage;
                // When checker is null this throws, and Job records the step as failed.
                bool run = checker.IsOkayToRun(information, out runMessage);
                bool path = checker.IsAValidOEMPath(information, "example source", false, out pathMessage);
                return "okay to run " + run + " '" + runMessage + "', valid path " + path + " '" + pathMessage + "'";
            });
        }

        private static string Provider(DataProviderTypes type, string licence, EncryptionDictionary encryption, EnforcementDictionary flags)
        {
            using (ILicenseDataProvider provider = LicenseDataProviderFactory.GetDataProvider(type, licence, encryption, flags))
            {
                return provider.GetType().Name + " status " + provider.Status + ", healthy " + provider.IsHealthy;
            }
        }

        /// <summary>Shows the licence dialog with the history and location the registry holds; prints what OK stored.</summary>
        private static string LicenceDialog(bool auto, ILicenseReader freeMode, EncryptionDictionary encryption, EnforcementDictionary flags, string typed)
        {
            // Two services on the same key: the dialog writes its location under the key itself,
            // and the model reads and writes its history under the subkey.
            var dialogRegistry = new RegistryService(RegistryKeyPath);
            var historyRegistry = new RegistryService(RegistryKeyPath + @"\LicencePathHistory");
            var model = new LicenseModel(historyRegistry, freeMode, encryption, flags);
            // Prints what the registry held before the dialog opens, to compare with the line
            // returned after OK.
            Console.WriteLine("  history in the registry: " + string.Join(" | ", model.Strings.Cast<string>()) + "; location: " + Location(dialogRegistry));
            if (auto)
            {
                PlayWhenShown<LicenseInformationDialog>("licence-dialog", "btnClose", form =>
                {
                    ComboBox licence = Find<ComboBox>(form, "hddLicenseFileName"), location = Find<ComboBox>(form, "comboBox_Location");
                    licence.Focus();
                    // The text is set while the licence box has focus, so moving focus to the
                    // location box next counts as leaving it.
                    licence.Text = typed;
                    // Leaving the licence box has the model check the licence.
                    location.Focus();
                    // Index 2 picks the third entry of the location list.
                    location.SelectedIndex = 2;
                });
            }
            using (var dialog = new LicenseInformationDialog(dialogRegistry) { ShowBuyNowButton = true, ShowLocationDropDown = true })
            {
                dialog.Model = model;
                // ShowDialog blocks until the dialog closes; with --auto, the timer from
                // PlayWhenShown clicks btnClose after about two seconds.
                DialogResult result = dialog.ShowDialog();
                // A second model built on the same registry service shows what was actually
                // stored, not what the first model holds in memory.
                var stored = new LicenseModel(historyRegistry, freeMode, encryption, flags);
                return result + ", location stored: " + Location(dialogRegistry) + ", history stored: " + string.Join(" | ", stored.Strings.Cast<string>());
            }
        }

        private static string Location(RegistryService registry)
        {
            try
            {
                // Any exception here, such as a missing value or an index outside the list, gives
                // "none" instead of failing the step.
                int index = registry.ReadData<int>(Expander.ExpandTokenisedString(TokenisedStrings.STR_REGISTRY_LOCATION_KEY_NAME));
                return LocationDetail.GetPossibleLocations()[index].ToString();
            }
            catch (Exception)
            {
                return "none";
            }
        }

        /// <summary>
        /// A caught exception is printed whole, stack trace included, after "FAILED".
        /// </summary>
        private static void Job(string name, Func<string> job)
        {
            try
            {
                Console.WriteLine(name + ": " + job());
            }
            catch (Exception e)
            {
                failed = true;
                Console.WriteLine(name + ": FAILED " + e);
            }
        }

        /// <summary>Once a form of type T is visible: fills it in, prints "SHOT name", waits 2 s and clicks the OK button.</summary>
        private static void PlayWhenShown<T>(string shot, string okButton, Action<Form> fill) where T : Form
        {
            // A Windows Forms timer ticks on the UI thread and only while a message loop runs,
            // which is why the dialog's own modal loop drives it.
            var timer = new Timer { Interval = 200 };
            // DateTime.MaxValue means "not filled yet"; the first tick that finds a visible form
            // fills it and stores the time.
            DateTime filled = DateTime.MaxValue;
            timer.Tick += (s, e) =>
            {
                // Ticks before the dialog is shown find no visible form of type T and return
                // without doing anything.
                Form form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (form == null) return;
                if (filled == DateTime.MaxValue)
                {
                    fill(form);
                    filled = DateTime.Now;
                    Console.WriteLine("SHOT " + shot);
                }
                else if (DateTime.Now - filled > TimeSpan.FromSeconds(2))
                {
                    // The timer is disposed before the click, so no later tick can click a second
                    // time or touch the closed form.
                    timer.Dispose();
                    Find<Button>(form, okButton).PerformClick();
                }
            };
            timer.Start();
        }

        private static TC Find<TC>(Control parent, string name) where TC : Control
        {
            // Controls.Find with true searches every descendant; Single throws when no control or
            // more than one has that name, and the cast throws when the control is of another
            // type.
            return (TC)parent.Controls.Find(name, true).Single();
        }
    }
}
