/*
 * Plays the part of a license data provider when no license exists. It always reports Healthy, no
 * enforcements, empty strings and null collections and maps, and it fails every section read with
 * an UnsupportedProduct LicensingException.
 */
namespace Valnenix.CLM.CLS
{
    using System;
    using System.Collections.ObjectModel;
    using System.Globalization;

    using Valnenix.BrandConfig;
    using Valnenix.CLM.CLS.Exceptions;
    using Valnenix.CLM.CLS.Interfaces;
    using Valnenix.CLM.SharedTypes.Rules;
    using Valnenix.CLM.Tokeniser;
    using LannoNex.Diagnostics;

    /// <summary>
    /// License data provider used when no license is present.
    /// </summary>
    public class NoLicenseDataProvider : ILicenseDataProvider
    {
        /// <summary>
        /// Only Dispose sets this, and no member checks it, so every member behaves the same after
        /// Dispose.
        /// </summary>
        private bool disposed;

        #region Private Methods
        private void Dispose(bool disposing)
        {
            const string methodName = "NoLicenseDataProvider::Dispose(bool)";
            Logger.MethodStart(methodName);

            if (!this.disposed)
            {
                this.disposed = true;
            }

            Logger.MethodEnd(methodName);
        }
        #endregion
        #region ILicenseDataProvider Members

        /// <summary>
        /// Always returns an error
        /// </summary>
        /// <param name="sectionTitle">The name of the key in the config file</param>
        /// <param name="encrypted">True if the section's value is encrypted.</param>
        /// <returns>Throws error always</returns>
        public ReadOnlyCollection<string> GetSection(string sectionTitle, bool encrypted)
        {
            // Forwards with performValidation true; the three-argument overload throws regardless.
            return this.GetSection(sectionTitle, encrypted, true);
        }

        /// <summary>
        /// Always throws error
        /// </summary>
        /// <param name="sectionTitle">The name of the key in the config file</param>
        /// <param name="encrypted">True if the section's value is encrypted.</param>
        /// <param name="performValidation">True to perform validation on the section.</param>
        /// <returns>Never returns.</returns>
        public ReadOnlyCollection<string> GetSection(string sectionTitle, bool encrypted, bool performValidation)
        {
            string message = string.Format(CultureInfo.InvariantCulture, "Failed to read license section : {0}", sectionTitle);
            // Always throws, naming the requested section in the message.
            throw new LicensingException(LicensingException.ExceptionType.UnsupportedProduct, message);
        }

        /// <summary>
        /// Returns an empty string for optional values, otherwise throws.
        /// </summary>
        /// <param name="sectionTitle">Not used.</param>
        /// <param name="valuePrefix">Not used.</param>
        /// <param name="encrypted">Not used.</param>
        /// <param name="valueIsOptional">True if a missing value is acceptable.</param>
        /// <returns>An empty string.</returns>
        public string GetValue(string sectionTitle, string valuePrefix, bool encrypted, bool valueIsOptional)
        {
            // Only valueIsOptional matters: true gives an empty string and false throws
            // UnsupportedProduct.
            if (valueIsOptional)
                return string.Empty;

            throw new LicensingException(LicensingException.ExceptionType.UnsupportedProduct, "specified section not found");
        }

        /// <summary>
        /// No enforcements.
        /// </summary>
        public Enforcements Enforcement
        {
            // 0 means no Enforcements flag is set.
            get { return 0; }
        }

        /// <summary>
        /// Always null.
        /// </summary>
        public ReadOnlyCollection<string> VersionCompatibility
        {
            // Returns null rather than an empty collection.
            get { return null; }
        }

        /// <summary>
        /// Always true.
        /// </summary>
        public bool IsHealthy
        {
            // Reports healthy even though there is no license, so checks that only look at
            // IsHealthy or Status go on to use this provider.
            get { return true; }
        }

        /// <summary>
        /// Always healthy.
        /// </summary>
        public LicenseDataProviderState Status
        {
            get { return LicenseDataProviderState.Healthy; }
        }

        /// <summary>
        /// Always an empty string.
        /// </summary>
        public string Checksum
        {
            get { return string.Empty; }
        }

        /// <summary>
        ///  Property returns the EncryptionDictionary object which indicates the algorithm used to decrypt this
        ///  license.
        /// </summary>
        public EncryptionDictionary EncryptionMap
        {
            get { return null; }
        }

        /// <summary>
        /// The brand specific product text.
        /// </summary>
        public string ProductName
        {
            // The brand text is token-expanded again on every read.
            get { return Valnenix.CLM.Tokeniser.Expander.ExpandTokenisedString(BrandResourceWrapper.BrandSpecific.Texts.IDS_BRAND_LIC_INFO_PCEX_AGENTS); }

        }

        /// <summary>
        /// For the no license provider object, this value is always empty.
        /// </summary>
        public string LicenseString
        {
            get { return string.Empty; }
        }

        #endregion

        /// <summary>
        /// Dispose of resources and suppress GC finalization.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
