/*
 * Turns a license key string into readable license data. Each constructor stores the key with
 * either an encryption rule or ready-made encryption and enforcement maps, then runs Init. Init
 * strips the product name from the key, builds default maps when none were given, decrypts the
 * code through a LicenseCodeProcessor and verifies its checksum. Init records most failures in the
 * status field instead of throwing; only a null key throws. After a successful Init the
 * constructor reads the version compatibility sections and marks the provider Healthy. Most
 * getters check disposal and then status, so a provider left in ChecksumFail, EncryptionFail or
 * Bad throws LicensingException when used, while IsHealthy and Status let callers test it first.
 */
namespace Valnenix.CLM.CLS
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.Text;
    using Valnenix.BrandConfig;
    using Valnenix.CLM.CLS.Exceptions;
    using Valnenix.CLM.CLS.Interfaces;
    using Valnenix.CLM.SharedTypes.Rules;
    using Valnenix.CLM.Tokeniser;
    using LannoNex.Diagnostics;
    using Valnenix.SLK;

    /// <summary>
    /// Provides license data read from an encrypted license key.
    /// </summary>
    public class LicenseKeyDataProvider : ILicenseDataProvider
    {
        /// <summary>
        /// Init passes this field by reference to PopProductNameFromCode, so after construction it
        /// holds whatever that call left in it, and that is what LicenseString returns.
        /// </summary>
        private string licenseCode;
        /// <summary>
        /// Created fresh by each Init and set to null by Dispose; every section read goes through
        /// it.
        /// </summary>
        private LicenseCodeProcessor codeProcessor;
        private string productName;
        /// <summary>
        /// Filled from the decrypted "Edition" section, not from flagMap, so the default flags
        /// built in Init do not show up in Enforcement.
        /// </summary>
        private Enforcements enforcementFlags;
        /// <summary>
        /// Maps a product name to its key string; InitialiseEncryption looks up productName in it
        /// and fails when there is no entry.
        /// </summary>
        private EncryptionDictionary encryptionMap;
        private EnforcementDictionary flagMap;
        /// <summary>
        /// Every exit from Init sets this; ThrowOnBadStatus lets only Initialising and Healthy
        /// through.
        /// </summary>
        private LicenseDataProviderState status;

        private bool disposed;

        /// <summary>
        /// Holds a single entry built by ReadVersionCompatibility, or stays null when Init fails.
        /// </summary>
        private ReadOnlyCollection<string> versionCompatibility;


        /// <summary>
        /// Only the first constructor sets this; Init puts it in front of the product name to form
        /// the default encryption key.
        /// </summary>
        private string encryptionRule;

        /// <summary>
        /// Create a provider for the given license key, using the given encryption rule.
        /// </summary>
        public LicenseKeyDataProvider(string licenseKey, string encryptionRule)
        {
            this.licenseCode = licenseKey;
            this.encryptionRule = encryptionRule;
            // Init returns false after it has set a failure status, so the version sections are
            // read only from a key that decrypted and passed its checksum.
            if (this.Init())
            {

                try
                {
                    // The collection always has exactly one element, for example "3.2" when the
                    // major section is "3" and the minor section is "2".
                    this.versionCompatibility = new ReadOnlyCollection<string>(new List<string> { this.ReadVersionCompatibility() });
                    this.status = LicenseDataProviderState.Healthy;
                }
                catch (LicensingException)
                {
                    // Only LicensingException is caught here, so any other exception from the
                    // version read escapes the constructor. A caught failure leaves the provider
                    // Bad even though decryption worked.
                    Logger.Write("Failed to read Version Compatibility section.", TraceLevel.Warning);
                    this.status = LicenseDataProviderState.Bad;
                }
            }
        }

        /// <summary>
        /// Create a provider for the given license key, using the given encryption and enforcement maps.
        /// </summary>
        public LicenseKeyDataProvider(string licenseKey, EncryptionDictionary encryptionMap
                                    , EnforcementDictionary flagMap)
        {
            licenseCode = licenseKey;
            this.encryptionMap = encryptionMap;
            this.flagMap = flagMap;
            // The maps are stored before Init so that Init skips building defaults. If
            // encryptionMap is passed as null, Init builds them with encryptionRule still null,
            // and string concatenation treats null as empty, so the key becomes just the product
            // name.
            if (Init())
            {
                try
                {
                    this.versionCompatibility = new ReadOnlyCollection<string>(new List<string> { this.ReadVersionCompatibility() });
                    this.status = LicenseDataProviderState.Healthy;
                }
                catch (LicensingException)
                {
                    Logger.Write("Failed to read Version Compatibility section.", TraceLevel.Warning);
                    this.status = LicenseDataProviderState.Bad;
                }
            }

        }

        /// <summary>
        /// Parses, decrypts and checks the key in this order and returns true only when all three
        /// succeed. Each failure sets a distinct status, logs, and returns false.
        /// </summary>
        private bool Init()
        {
            const string methodName = "LicenseKeyDataProvider::Init";
            Logger.MethodStart(methodName);

            // This is the only failure Init throws instead of reporting through status, so a null
            // key makes either constructor throw.
            if (null == licenseCode)
            {
                Logger.Write("Empty license key", TraceLevel.Error);
                Logger.MethodEnd(methodName, false);
                throw new ArgumentNullException("licenseCode");
            }

            bool initialised = false;

            var configuration = new LicenseCodeProcessorConfiguration();
            this.codeProcessor = new LicenseCodeProcessor(configuration);

            try
            {
                // Initialising passes ThrowOnBadStatus, so reads made during setup are not
                // refused.
                this.status = LicenseDataProviderState.Initialising;

                {
                    try
                    {
                        // The product name must come off first, because it selects the encryption
                        // key; on a malformed key the status becomes Bad.
                        this.productName = LicenseCodeProcessor.PopProductNameFromCode(ref this.licenseCode);

                        // initialise code processor
                        this.codeProcessor.EncryptedLicenseCode = this.licenseCode;
                    }
                    catch (LicensingException ex)
                    {
                        this.status = LicenseDataProviderState.Bad;
                        Logger.Write(string.Format(CultureInfo.InvariantCulture, "Bad license key : {0}", ex.Message), TraceLevel.Error);
                        Logger.MethodEnd(methodName, false);
                        return initialised;
                    }
                }

                // This is reached only when no map was supplied. With rule "R" and product "P",
                // the key is "RP" and the map holds P → "RP"; InitialiseEncryption later prepends
                // the product again, giving "PRP".
                if (null == this.encryptionMap)
                {
                    // Encrypt with our product name by default.
                    string key = this.encryptionRule + this.productName;
                    this.encryptionMap = new EncryptionDictionary();
                    this.encryptionMap.Add(this.productName, key);

                    this.flagMap = new EnforcementDictionary();
                    // This fixed set goes into flagMap under the product name. The Enforcement
                    // property returns the Edition flags instead.
                    Enforcements value = Enforcements.IsProduction | Enforcements.UsersEditCount
                                         | Enforcements.UsersLimited | Enforcements.ProductLimited
                                         | Enforcements.SagresSignature | Enforcements.CanChangeMachineName
                                         | Enforcements.ErrorLogging;
                    this.flagMap.Add(this.productName, value);
                }

                try
                {
                    // Decryption has to finish before VerifyChecksum, which works on the decrypted
                    // data.
                    this.InitialiseEncryption();

                    // check the checksum
                    if (!this.codeProcessor.VerifyChecksum("AUTHENTICATION"))
                    {
                        // A checksum mismatch is reported through status and a false return, not
                        // through an exception.
                        this.status = LicenseDataProviderState.ChecksumFail;
                        Logger.Write("License file failed verify checksum.");
                        Logger.MethodEnd(methodName, false);
                        return initialised;
                    }
                    //success!
                }
                catch (LicensingException ex)
                {
                    // This catches LicensingException from InitialiseEncryption, such as a product
                    // with no map entry or a failed section read.
                    this.status = LicenseDataProviderState.EncryptionFail;
                    Logger.Write(string.Format(CultureInfo.InvariantCulture, "Initialise encryption failed: {0}", ex.Message), TraceLevel.Error);
                    Logger.MethodEnd(methodName, false);
                    return initialised;
                }
                //success!
            }
            catch (Exception e)
            {
                // Any other exception in parsing or decryption, for example a non-numeric Edition
                // value, ends up here as Bad.
                this.status = LicenseDataProviderState.Bad;
                Logger.Write(string.Format(CultureInfo.InvariantCulture, "Bad license key : {0}", e.Message), TraceLevel.Error);
                Logger.MethodEnd(methodName, false);
                return initialised;
            }

            // Reached only after the key was parsed, decrypted and checksum-verified.
            initialised = true;
            Logger.MethodEnd(methodName, true);
            return initialised;
        }

        /// <summary>
        /// Looks up the key string for productName, prefixes it with the product name, and hands
        /// the ASCII bytes of that string to InitEncryption with the SHA1 and RC4 selections. It
        /// then decrypts the code and reads the Edition flags. Any failure propagates to Init.
        /// </summary>
        private void InitialiseEncryption()
        {
            const string methodName = "LicenseKeyDataProvider::InitialiseEncryption";
            Logger.MethodStart(methodName);

            try
            {
                this.status = LicenseDataProviderState.Initialising;

                string configString;
                // A product with no map entry throws UnsupportedProduct, which Init records as
                // EncryptionFail.
                if (this.encryptionMap.ContainsKey(this.productName))
                {
                    // For example, product "P" with map value "RP" gives "PRP".
                    configString = this.productName + this.encryptionMap[this.productName];
                }
                else
                {
                    string message = "Didn't find encryption key";

                    Logger.Write(message, TraceLevel.Error);
                    throw new LicensingException(LicensingException.ExceptionType.UnsupportedProduct, message);
                }

                this.codeProcessor.InitEncryption(this.GetHashBytes(configString),
                                                   Cryptor.HashType.SHA1,
                                                   Cryptor.EncryptionType.RC4);

                // CloseEncryption comes right after DecryptCode, and the Edition read below works
                // on the already decrypted code.
                this.codeProcessor.DecryptCode();
                this.codeProcessor.CloseEncryption();

                // Convert.ToUInt32 turns a null value into 0, meaning no flags, and throws
                // FormatException on non-numeric text, which Init turns into Bad.
                this.enforcementFlags = (Enforcements)Convert.ToUInt32(this.codeProcessor.ReadData("Edition"));
            }
            finally
            {
                // The end of the method is logged on both success and throw.
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Maps each failure state to a LicensingException with its own message. Initialising and
        /// Healthy pass, and any unlisted value is treated as an unknown error.
        /// </summary>
        private void ThrowOnBadStatus()
        {
            switch (this.status)
            {
                case LicenseDataProviderState.None:
                    throw new LicensingException(LicensingException.ExceptionType.UnknownError, "An unknown error occurred.");
                case LicenseDataProviderState.ChecksumFail:
                    throw new LicensingException(LicensingException.ExceptionType.Invalid, "License key bad checksum.");
                case LicenseDataProviderState.EncryptionFail:
                    throw new LicensingException(LicensingException.ExceptionType.Invalid, "License key bad encryption.");
                case LicenseDataProviderState.Bad:
                    throw new LicensingException(LicensingException.ExceptionType.Invalid, "Invalid license key.");
                case LicenseDataProviderState.CLSNotLicensed:
                    throw new LicensingException(LicensingException.ExceptionType.Invalid, "This CLS version is not licensed.");
                case LicenseDataProviderState.Initialising:
                case LicenseDataProviderState.Healthy:
                    break;
                default:
                    throw new LicensingException(LicensingException.ExceptionType.UnknownError, "An unknown error occurred.");
            }
        }


        /// <summary>
        /// Always an empty string.
        /// </summary>
        public string Checksum
        {
            get { return string.Empty; }
        }

        #region ILicenseDataProvider Members
        /// <summary>
        /// The product name read from the license key.
        /// </summary>
        /// <exception cref="ObjectDisposedException">If disposed is true.</exception>
        /// <exception cref="LicensingException">If the license key is not in a usable state.</exception>
        public string ProductName
        {
            get
            {
                // Disposal is checked before status, so a disposed provider reports
                // ObjectDisposedException whatever its state.
                this.ThrowIfDisposed();
                this.ThrowOnBadStatus();
                return this.productName;
            }
        }

        /// <summary>
        /// Property returns the EncryptionDictionary object which indicates the algorithm used to decrypt this
        /// license.
        /// </summary>
        public EncryptionDictionary EncryptionMap
        {
            // No disposal or status check is done, so after a failed decrypt this still returns
            // the map Init built or was given.
            get { return this.encryptionMap; }
        }

        /// <summary>
        /// Flags indicating license application level enforcements.
        /// </summary>
        public Enforcements Enforcement
        {
            get
            {
                this.ThrowIfDisposed();
                this.ThrowOnBadStatus();
                return this.enforcementFlags;
            }
        }

        /// <summary>
        /// True is the object has been initialised successfully.
        /// </summary>
        public bool IsHealthy
        {
            // There is no disposal check, so this can still be read after Dispose.
            get { return (LicenseDataProviderState.Healthy == this.status); }
        }

        /// <summary>
        /// One of the LicenseDataProviderState enum values.
        /// </summary>
        public LicenseDataProviderState Status
        {
            // Disposal is checked but status is not, so a failure state can be inspected without
            // an exception.
            get
            {
                this.ThrowIfDisposed();
                return this.status;
            }
        }

        /// <summary>
        /// List of Software versions this licence pertains to.
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<string> VersionCompatibility
        {
            get
            {
                this.ThrowIfDisposed();
                this.ThrowOnBadStatus();
                // Healthy is set only after this collection is assigned, so once construction has
                // finished, a call that passes the status check gets the one-element collection.
                return this.versionCompatibility;
            }
        }

        /// <summary>
        /// The original license string.
        /// </summary>
        public string LicenseString
        {
            // There is no disposal or status check; the value is the key after Init has taken the
            // product name from it.
            get { return this.licenseCode; }
        }
        #endregion

        /// <summary>
        /// Close resources and suppress finalise
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #region Public methods

        /// <summary>
        /// This provides access to the code processor object. This is so external classes can read custom keys
        /// without recoding this object each time.
        /// </summary>
        /// <param name="sectionTitle">The name of the key in the config file</param>
        /// <param name="encrypted">True if the section's value is encrypted.</param>
        /// <returns>The value of the specified key.</returns>
        public ReadOnlyCollection<string> GetSection(string sectionTitle, bool encrypted)
        {
            // Forwards with performValidation set to false.
            return GetSection(sectionTitle, encrypted, false);
        }

        /// <summary>
        /// This provides access to the code processor object. This is so external classes can read custom keys
        /// without recoding this object each time.
        /// </summary>
        /// <param name="sectionTitle">The name of the key in the config file</param>
        /// <param name="encrypted">True if the section's value is encrypted.</param>
        /// <param name="performValidation">True to perform validation on the section.</param>
        /// <returns>The value of the specified key.</returns>
        public ReadOnlyCollection<string> GetSection(string sectionTitle, bool encrypted, bool performValidation)
        {
            const string methodName = "licenseKeyCodeDataProvider::GetSection";
            Logger.MethodStart(methodName);
            ThrowIfDisposed();
            ThrowOnBadStatus();
            ReadOnlyCollection<string> data = null;

            try
            {
                try
                {
                    // The processor's result is turned into text with ToString and wrapped as the
                    // only element of a read-only collection.
                    data = new ReadOnlyCollection<string>(new List<string> { this.codeProcessor.ReadData(sectionTitle, encrypted, performValidation).ToString() });
                }
                catch (Exception e)
                {
                    // Every read failure, whatever its type, is rethrown as an Invalid
                    // LicensingException that names the section.
                    string message = string.Format(CultureInfo.InvariantCulture, "Failed to read license section : {0} : {1}", sectionTitle, e.Message);
                    Logger.Write(message, TraceLevel.Error);
                    throw new LicensingException(LicensingException.ExceptionType.Invalid, message);
                }

                if (0 == data.Count)
                {
                    string message = string.Format(CultureInfo.InvariantCulture, "Failed to read license section : {0}", sectionTitle);
                    Logger.Write(message, TraceLevel.Error);
                    throw new LicensingException(LicensingException.ExceptionType.Invalid, message);
                }

                return data;
            }
            finally
            {
                // The end is logged whether the read returned or threw.
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// This gets the value from the license file with the specified section title. si used for legacy license keys.
        /// </summary>
        /// <param name="sectionTitle">Name of the section</param>
        /// <param name="prefix">Not used</param>
        /// <param name="encrypted">True if the section's value is encrypted.</param>
        /// <param name="valueIsOptional">Not Used.</param>
        /// <returns>string value from the section in the license.</returns>
        public string GetValue(string sectionTitle, string prefix, bool encrypted, bool valueIsOptional)
        {
            // Only sectionTitle and encrypted reach GetSection; prefix and valueIsOptional have no
            // effect. A section that cannot be read surfaces as a LicensingException, not as an
            // empty string.
            const string methodName = "LicenseKeyCodeData";
            Logger.MethodStart(methodName);
            string returnValue = string.Empty;
            var valueContainer = this.GetSection(sectionTitle, encrypted);
            if ((null != valueContainer)
                 && (1 == valueContainer.Count))
            {
                // GetSection yields a single element, and that element is returned as the value.
                returnValue = valueContainer[0];
            }

            Logger.MethodEnd(methodName);
            return returnValue;
        }
        #endregion

        #region Helper Methods
        private byte[] ReadLicenseIDBytes()
        {
            // The "as" cast gives null when the section is not a byte array.
            return this.codeProcessor.ReadData("License ID") as byte[];
        }

        /// <summary>
        /// Gets the license ID object.
        /// </summary>
        /// <returns>Guid for this license</returns>
        public Guid GetLicenseID()
        {
            byte[] bytes = this.ReadLicenseIDBytes();
            // The Guid constructor needs exactly 16 bytes: a null array throws
            // ArgumentNullException and any other length throws ArgumentException.
            return new Guid(bytes);
        }

        /// <summary>
        /// Gets the encrypted guid from the license object as a string.
        /// </summary>
        /// <returns>Guid as string.</returns>
        public string GetEncryptedLicenseID()
        {
            // read the bytes of the generated license ID
            byte[] rawLicenseID = this.ReadLicenseIDBytes();
            // Each call uses a fresh random salt and IV, so encrypting the same ID twice gives
            // different strings.
            var licenseIDCryptor = new LicenseKeyIDCryptor();

            // Encrypt the bytes using AES
            return licenseIDCryptor.Encrypt(rawLicenseID);
        }

        private void ThrowIfDisposed()
        {
            if (this.disposed)
            {
                // Every getter and GetSection that checks disposal ends here after Dispose.
                Logger.Write("Attempted to use disposed LicenseKeyDataProvider object");
                throw new ObjectDisposedException("LicenseKeyDataProvider");
            }
        }

        private string ReadVersionCompatibility()
        {
            string temp = this.codeProcessor.ReadData("Version Compatibility").ToString();
            string versionCompatibility = this.codeProcessor.ReadData("Version Compatibility Minor").ToString();
            // The parse uses en-US so that the dot is the decimal separator. Decimal keeps the
            // scale, so major "3" with minor "10" gives 3.10, while minor "1" gives 3.1.
            return Convert.ToDecimal(string.Format("{0}.{1}", temp, versionCompatibility), new CultureInfo("en-US")).ToString();
        }

        private byte[] GetHashBytes(string str)
        {
            // ASCIIEncoding replaces every character outside ASCII with '?', so such characters in
            // the product name or key all map to the same byte.
            var encoding = new ASCIIEncoding();
            return encoding.GetBytes(str);
        }

        /// <summary>
        /// Drops the processor and sets the disposed flag. Later calls only log, and the getters
        /// that check disposal throw ObjectDisposedException from then on.
        /// </summary>
        private void Dispose(bool disposing)
        {
            const string methodName = "LicenseKeyDataProvider::Dispose(bool)";
            Logger.MethodStart(methodName);

            if (!this.disposed)
            {
                if (disposing && null != this.codeProcessor)
                {
                    this.codeProcessor = null;
                }

                this.disposed = true;
            }

            Logger.MethodEnd(methodName);
        }
        #endregion
    }
}
