using Valnenix.CLM.CLS.Interfaces;

namespace Valnenix.CLM.CLS
{
    /// <summary>
    /// This class implements the Factory pattern, creating and returning
    /// a license data provider based on the source of the license data.
    /// </summary>
    public static class LicenseDataProviderFactory
    {
        /// <summary>
        /// This method returns an instance of a license data provider object,
        /// depending on what the dataSource parameter is.
        /// </summary>
        /// <param name="isProviderForLicenseKey">Flag that indicates license key or local provider</param>
        /// <param name="licenseString">The license string containing the license data.</param>
        /// <param name="encryptionMap">The encryption map to use for decrypting the license data.</param>
        /// <param name="flagMap">The flag map to use for decrypting the license data.</param>
        /// <returns>A license data provider.</returns>
        public static ILicenseDataProvider GetDataProvider(bool isProviderForLicenseKey, string licenseString, EncryptionDictionary encryptionMap, EnforcementDictionary flagMap)
        {
            ILicenseDataProvider dataProvider = null;

            // True selects the licence key provider; false always selects the local file
            // provider, never the no-license one.
            if (isProviderForLicenseKey)
            {
                dataProvider = new LicenseKeyDataProvider(licenseString, encryptionMap, flagMap);                    
            }
            else
            {
                dataProvider = new LocalLicenseDataProvider(licenseString, encryptionMap, flagMap);
            }

            return dataProvider;
        }

        /// <summary>
        /// This method returns an instance of a license data provider object,
        /// depending on what the dataSource parameter is.
        /// </summary>
        /// <param name="isProviderForLicenseKey">Flag that indicates license key or local provider</param>
        /// <param name="licenseString">The license string containing the license data.</param>
        /// <param name="encryptionRule">the encryption rule version specified by the license key.</param>
        /// <returns>A license data provider.</returns>
        public static ILicenseDataProvider GetDataProvider(bool isProviderForLicenseKey, string licenseString, string encryptionRule)
        {
            ILicenseDataProvider dataProvider = null;

            if (isProviderForLicenseKey)
            {
                dataProvider = new LicenseKeyDataProvider(licenseString, encryptionRule);
            }
            else
            {
                dataProvider = new LocalLicenseDataProvider(licenseString, encryptionRule);
            }

            return dataProvider;
        }

        /// <summary>
        /// This method returns an instance of a license data provider object,
        /// depending on what the dataSource parameter is.
        /// </summary>
        /// <param name="providerType">The type of provider to return.</param>
        /// <param name="licenseString">The license string containing the license data.</param>
        /// <param name="encryptionMap">The encryption map to use for decrypting the license data.</param>
        /// <param name="flagMap">The flag map to use for decoding the license data.</param>
        /// <returns>A license data provider.</returns>
        public static ILicenseDataProvider GetDataProvider(DataProviderTypes providerType, string licenseString, EncryptionDictionary encryptionMap, EnforcementDictionary flagMap)
        {
            // This variable will be the return value for this method.
            ILicenseDataProvider dataProvider = null;

            // Remote is rejected with an exception; any unlisted value falls back to the local
            // file provider.
            switch (providerType)
            {
                case DataProviderTypes.IniFile:
                    dataProvider = new LocalLicenseDataProvider(licenseString, encryptionMap, flagMap);
                    break;

                case DataProviderTypes.Key:
                    dataProvider = new LicenseKeyDataProvider(licenseString, encryptionMap, flagMap);
                    break;

                // NoLicense ignores the license string and maps, so they may be null for this
                // case.
                case DataProviderTypes.NoLicense:
                    dataProvider = new NoLicenseDataProvider();
                    break;

                case DataProviderTypes.Remote:
                    throw new System.NotImplementedException("Data provider for Central Licensing is not available in providers factory");
                
                default:
                    dataProvider = new LocalLicenseDataProvider(licenseString, encryptionMap, flagMap);
                    break;
            }

            return dataProvider;
        }
    }
}
