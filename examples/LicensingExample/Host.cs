// What the host program hands to the licensing parts: the registry service (IRegistryService, over a key under
// HKEY_CURRENT_USER) and the licence dialog's model (ILicenseInformationModel). The model shows free mode, reads the
// licence file the user names through LicenseDataProviderFactory and keeps the licence-path history in the registry
// through HistoryComboProvider.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Windows.Forms;
using LannoNex.Controls;
using Microsoft.Win32;
using Valnenix.BrandSpecificServices.Services;
using Valnenix.CLM.CLS;
using Valnenix.CLM.CLS.Interfaces;
using Valnenix.CLM.SharedTypes.ClientErrorCodes;

namespace LicensingExample
{
    /// <summary>Named values under HKEY_CURRENT_USER\&lt;keyPath&gt;.</summary>
    public class RegistryService : IRegistryService
    {
        private readonly string keyPath;

        public RegistryService(string keyPath)
        {
            this.keyPath = keyPath;
        }

        public int CountValues()
        {
            // Opens the key read-only; a missing key counts as zero values.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyPath))
            {
                return key == null ? 0 : key.ValueCount;
            }
        }

        /// <summary>A missing string reads as null; a missing number throws.</summary>
        public T ReadData<T>(string valueName)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyPath))
            {
                object value = key == null ? null : key.GetValue(valueName);
                if (value == null && typeof(T).IsValueType)
                {
                    throw new KeyNotFoundException("No registry value " + valueName + " under " + keyPath);
                }
                // The cast unboxes, so T must match the stored kind exactly: a DWORD value reads
                // as int, and asking for long throws InvalidCastException.
                return (T)value;
            }
        }

        public void SaveData<T>(string valueName, T data)
        {
            // CreateSubKey opens the key for writing and creates it if missing; SetValue picks the
            // value kind from the runtime type, storing an int as a DWORD and a string as a string
            // value.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(keyPath))
            {
                key.SetValue(valueName, data);
            }
        }

        public void DeleteData(string valueName)
        {
            // The key is opened writable for the delete; a missing key or value is ignored.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyPath, true))
            {
                if (key != null) key.DeleteValue(valueName, false);
            }
        }
    }

    /// <summary>The licence dialog's model: free mode until a licence file passes the checks.</summary>
    public class LicenseModel : ILicenseInformationModel
    {
        private readonly IHistoryComboBoxProvider history;
        private readonly ILicenseReader freeMode;
        private readonly EncryptionDictionary encryption;
        private readonly EnforcementDictionary flags;
        private ILicenseInformationView view;

        /// <summary>
        /// The history registry is wrapped here, but the view stays null until Initialise, which
        /// must come before any method that writes to the view.
        /// </summary>
        public LicenseModel(IRegistryService historyRegistry, ILicenseReader freeMode, EncryptionDictionary encryption, EnforcementDictionary flags)
        {
            history = new HistoryComboProvider(historyRegistry);
            this.freeMode = freeMode;
            this.encryption = encryption;
            this.flags = flags;
        }

        /// <summary>What the last check of a licence file found.</summary>
        public LicenseDataProviderState LastStatus { get; private set; }

        public void Initialise(ILicenseInformationView view)
        {
            this.view = view;
            string product;
            DateTime start;
            uint days;
            bool unlimited, isDefault;
            ReadOnlyCollection<string> agents;
            // The view starts from the free-mode reader alone, with no licence file read here; an
            // empty agent list shows as "none".
            freeMode.GetProductName(out product);
            freeMode.GetStartDate(out start);
            freeMode.GetSubscriptionLength(out days, out unlimited, out isDefault);
            freeMode.GetListOfAgents(out agents);
            view.SetProductName(product);
            view.SetEdition("Free mode");
            view.SetLicenseDetailsTitle("Licence details:");
            view.SetLicenseDetails(new List<string>
            {
                "Start: " + start.ToShortDateString(),
                "Subscription: " + days + " days",
                "Agents: " + (agents.Count == 0 ? "none" : string.Join(", ", agents)),
            }.AsReadOnly());
        }

        public void BuyNowClicked()
        {
            view.ShowMessageBox("This example has no shop.", "Buy Now", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public ClientErrorCode OASAgentStateOnLastDisplay
        {
            get { return default(ClientErrorCode); }
        }

        /// <summary>
        /// Typing a path does nothing here; ViewClosing is what checks the licence.
        /// </summary>
        public void LicenseFilePath_TextChanged(string licenseStringFromTexBox)
        {
        }

        public void GetBrowseDialogSettings(string licenseFilePath, out string title, out string filter, out string initalDirectory, out string fileName)
        {
            title = "Choose the licence file";
            // The filter is a list of label and pattern pairs separated by bars: licence .ini
            // files first, then all files.
            filter = "Licence files (*.ini)|*.ini|All files (*.*)|*.*";
            // Path.GetDirectoryName can throw on invalid path characters, so such a path, or an
            // empty one, leaves both the folder and the file name empty; C:\lic\a.ini gives folder
            // C:\lic and name a.ini.
            bool hasPath = !string.IsNullOrEmpty(licenseFilePath) && licenseFilePath.IndexOfAny(Path.GetInvalidPathChars()) < 0;
            initalDirectory = hasPath ? Path.GetDirectoryName(licenseFilePath) : "";
            fileName = hasPath ? Path.GetFileName(licenseFilePath) : "";
        }

        public bool BrowsedToFile(string licenseFilePath)
        {
            // A browsed file is accepted only when it exists.
            return File.Exists(licenseFilePath);
        }

        /// <summary>A refused licence does not keep the dialog open: the program stays in free mode.</summary>
        public bool ViewClosing(string licenseString)
        {
            // An empty string skips the check and leaves LastStatus as it was.
            if (!string.IsNullOrEmpty(licenseString)) CheckLicenseIsValid(licenseString);
            return true;
        }

        public void ViewClosed()
        {
            Console.WriteLine("  dialog closed with OK, licence status " + LastStatus);
        }

        public bool CheckLicenseIsValid(string licenseString)
        {
            // The licence string is passed as the ini source, together with the encryption and
            // enforcement tables given at construction; using disposes the provider once its
            // status is read.
            using (ILicenseDataProvider provider = LicenseDataProviderFactory.GetDataProvider(DataProviderTypes.IniFile, licenseString, encryption, flags))
            {
                // LastStatus is stored before the view is updated, so ViewClosed later reports the
                // result of this check.
                LastStatus = provider.Status;
                view.SetLicenseDetails(new List<string> { licenseString + ": " + provider.Status }.AsReadOnly());
                return provider.IsHealthy;
            }
        }

        /// <summary>
        /// History reads and saves go straight to the HistoryComboProvider made in the constructor.
        /// </summary>
        public StringCollection Strings
        {
            get { return history.Strings; }
        }

        public void Save()
        {
            history.Save();
        }
    }
}
