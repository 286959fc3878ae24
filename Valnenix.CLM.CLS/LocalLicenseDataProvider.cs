#region Using Directives

using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Security.Cryptography;
using System.IO;
using System.Text;

using Valnenix.CLM.SharedTypes.Rules;
using Valnenix.CLM.CLS.Interfaces;
using SLK = Valnenix.SLK;
using LannoNex.Diagnostics;
using Exceptions = Valnenix.CLM.CLS.Exceptions;

#endregion

namespace Valnenix.CLM.CLS
{
    /// <summary>
    /// Class implements the local license data provider
    /// </summary>
    public class LocalLicenseDataProvider : ILicenseDataProvider, IDisposable
    {
        #region Member Data

        /// <summary>
        /// ini file processor
        /// </summary>
        private SLK.SLK iniFileProcessor = null;

        /// <summary>
        /// Serial license number
        /// </summary>
        private string sln = null;

        /// <summary>
        /// license file path
        /// </summary>
        private string licenseFilePath = null;
        /// <summary>
        /// Product Name
        /// </summary>
        private string productName = null;
        /// <summary>
        /// enforcement flags
        /// </summary>
        private Enforcements enforcementFlags = Enforcements.None;
        /// <summary>
        /// Encryption Map
        /// </summary>
        private EncryptionDictionary encryptionMap = null;
        /// <summary>
        /// Flag map
        /// </summary>
        private EnforcementDictionary flagMap = null;
        /// <summary>
        /// status
        /// </summary>
        private LicenseDataProviderState status = LicenseDataProviderState.None;
        /// <summary>
        /// disposed flag
        /// </summary>
        private bool disposed = false;
        /// <summary>
        /// Prefix used with the product name when generating the encryption dictionary
        /// </summary>
        private string encryptionRule = null;

        #endregion

        #region Constructors

        /// <summary>
        /// Custom constructor for BRIAN.
        /// </summary>
        /// <param name="licenseFilePath">Path to the license file to process.</param>
        /// <param name="encryptionMap">Encryption Map</param>
        /// <param name="flagMap">Enforcement flags</param>
        public LocalLicenseDataProvider(string licenseFilePath, EncryptionDictionary encryptionMap, EnforcementDictionary flagMap)
        {
            const string nameSpaceClassMethod = "LocalLicenseDataProvider::LocalLicenseDataProvider";

            Logger.MethodStart(nameSpaceClassMethod, new object[] { licenseFilePath });

            this.encryptionMap = encryptionMap;
            this.flagMap = flagMap;


            // ATTEMPT TO INITIALIZE THE PROVIDER
            if (this.Init(licenseFilePath))
            {
                // WE ARE OKAY
                this.status = LicenseDataProviderState.Healthy;
            }

            Logger.MethodEnd(nameSpaceClassMethod);
        }

        /// <summary>
        /// Custom constructor for CLM brands
        /// </summary>
        /// <param name="licenseFilePath">Path to the license file to process.</param>
        /// <param name="encryptionRule">Prefix used with the product name when generating the encryption dictionary.</param>
        public LocalLicenseDataProvider(string licenseFilePath, string encryptionRule )
        {
            const string nameSpaceClassMethod = "LocalLicenseDataProvider::LocalLicenseDataProvider";
            Logger.MethodStart(nameSpaceClassMethod, new object[] { licenseFilePath });

            this.encryptionRule = encryptionRule;

            // ATTEMPT TO INITIALIZE THE PROVIDER
            if (this.Init(licenseFilePath))
            {
                try
                {
                    this.versionCompatibility = this.GetSection(licenseVersionCompatibilitySectionTitle, true, dontValidate);
                    this.status = LicenseDataProviderState.Healthy;
                }
                catch (Exceptions.LicensingException)
                {
                    Logger.Write("Failed to read Version Compatibility section.", System.Diagnostics.TraceLevel.Warning);
                    this.status = LicenseDataProviderState.Bad;
                }

            }
            Logger.MethodEnd(nameSpaceClassMethod);
        }

        /// <summary>
        /// destructor
        /// </summary>
        ~LocalLicenseDataProvider()
        {
            this.Dispose(false);
        }

        #endregion

        #region Properties

        public EncryptionDictionary EncryptionMap
        {
            get
            {
                return this.encryptionMap;
            }
        }

        /// <summary>
        /// gets the license file path - returned as the string representation of the license source.
        /// </summary>
        public string LicenseString
        {
            get
            {
                this.ThrowIfDisposed();

                // RETURN THE LICENSE FILE PATH REGARDLESS OF STATUS
                return this.licenseFilePath;
            }
        }

        /// <summary>
        /// gets the license product name
        /// </summary>
        public string ProductName
        {
            get
            {
                this.ThrowIfDisposed();

                // PERFORM A STATUS CHECK
                this.ThrowOnBadStatus();

                // RETURN THE PRODUCT NAME
                return this.productName;
            }
        }

        /// <summary>
        /// gets the license enforcement flags
        /// </summary>
        public Enforcements Enforcement
        {
            get
            {
                const string nameSpaceClassMethod = "LocalLicenseDataProvider::Enforcement";
                Logger.MethodStart(nameSpaceClassMethod);

                // PERFORM A STATUS CHECK
                this.ThrowOnBadStatus();

                this.ThrowIfDisposed();

                // RETRIEVE THE ENFORCEMENT FLAGS
                Logger.MethodEnd(nameSpaceClassMethod, this.enforcementFlags);
                return this.enforcementFlags;
            }
        }

        private static string licenseVersionCompatibilitySectionTitle = "Version Compatibility";
        /// <summary>
        /// Cms version compatibility.
        /// </summary>
        private ReadOnlyCollection<string> versionCompatibility = null;
        /// <summary>
        /// Gets the version compatibility data for the CMS.
        /// </summary>
        /// <returns>Returns the lines of the Version compatibility section.</returns>
        public ReadOnlyCollection<string> VersionCompatibility
        {
            get
            {
                const string nameSpaceClassMethod = "LocalLicenseDataProvider::VersionCompatibility";
                Logger.MethodStart(nameSpaceClassMethod);

                // PERFORM A STATUS CHECK
                this.ThrowOnBadStatus();

                this.ThrowIfDisposed();

                // RETRIEVE THE VERSION COMPATIBILITY
                Logger.MethodEnd(nameSpaceClassMethod, this.versionCompatibility);
                return this.versionCompatibility;
            }
        }
        #endregion

        #region Privates Methods
        private static string licenseSlnSectionTitle = "SLN";
        private static string licenseSlnSectionPrefix = "SLN=";
        private static string licenseProductSectionTitle = "Product";
        private static string licenseProductSectionPrefix = "Product=";
        private static string licenseEditionSectionTitle = "Edition";
        private static string licenseEditionSectionPrefix = "";

        /// <summary>
        /// initialize method
        /// </summary>
        /// <param name="licenseFilePath">File path</param>
        /// <returns>true if successfully initialized</returns>
        private bool Init(string licenseFilePath)
        {
            string nameSpaceClassMethod = "LocalLicenseDataProvider::Init";

            Logger.MethodStart(nameSpaceClassMethod, new object[] { licenseFilePath });

            // SANITY CHECK THE INCOMING PATH
            if (null == licenseFilePath)
            {
                Logger.Write("licenseFilePath was null", System.Diagnostics.TraceLevel.Error);
                throw new ArgumentNullException("licenseFilePath");
            }

            // DEFAULT RETURN VALUE
            bool retVal = false;

            try
            {
                // CACHE THE LICENSE FILE PATH
                this.licenseFilePath = licenseFilePath;

                // CREATE THE INI FILE PROCESSOR
                this.iniFileProcessor = new SLK.SLK();

                try
                {
                    // OPEN THE INI FILE
                    this.iniFileProcessor.Open(licenseFilePath);

                    // PERFORM A CHECKSUM CALCULATION
                    if (!this.iniFileProcessor.VerifyChecksum())
                    {
                        this.status = LicenseDataProviderState.ChecksumFail;
                        Logger.Write("License file failed verify checksum.");
                        return retVal;
                    }

                    // UPDATE THE STATUS
                    this.status = LicenseDataProviderState.Initialising;

                    // READ THE PRODUCT ID
                    try
                    {
                        this.productName = GetValue(licenseProductSectionTitle, licenseProductSectionPrefix, dontEncrypt, notOptional);
                    }

                    catch (Exceptions.LicensingException exception)
                    {
                        this.status = LicenseDataProviderState.Bad;
                        Logger.Write(string.Format(CultureInfo.InvariantCulture, "License file bad : {0}", exception.Message), System.Diagnostics.TraceLevel.Error);
                        return retVal;
                    }


                    if (null == this.encryptionMap)
                    {
                        string d = encryptionRule + this.productName;
                        encryptionMap = new EncryptionDictionary();
                        encryptionMap.Add(productName, d);

                        this.flagMap = new EnforcementDictionary();
                        Enforcements allFlags = Enforcements.Net | Enforcements.Engines | Enforcements.Icons | Enforcements.Ladybird | Enforcements.FailureCache | Enforcements.Workbench | Enforcements.BRIAN;
                        flagMap.Add(productName, allFlags);
                    }

                    
                    try
                    {
                        // ATTEMPT TO INITIALISE THE ENCRYPTION
                        this.InitialiseEncryption();
                    }
                    catch (Exceptions.LicensingException exception)
                    {
                        // UNABLE TO INITIALISE ENCRYPTION
                        this.status = LicenseDataProviderState.EncryptionFail;
                        Logger.Write(string.Format(CultureInfo.InvariantCulture, "Initialise encryption failed: {0}", exception.Message), System.Diagnostics.TraceLevel.Error);
                        return retVal;
                    }

                }
                catch (FileNotFoundException)
                {
                    // THIS IS A FILE NOT FOUND
                    this.status = LicenseDataProviderState.Missing;
                    Logger.Write("License file missing.", System.Diagnostics.TraceLevel.Error);
                    return retVal;
                }
                catch (Exceptions.LicensingException exception)
                {
                    // THIS IS A ERROR FROM THE SLK
                    this.status = LicenseDataProviderState.Inaccessible;
                    Logger.Write(string.Format(CultureInfo.InvariantCulture, "License file inaccessible : {0}", exception.Message), System.Diagnostics.TraceLevel.Error);
                    return retVal;
                }
                catch(Exception exception)
                {
                    // EVERYTHING HERE IS BAD THIS IS A BAD FILE
                    this.status = LicenseDataProviderState.Bad;
                    Logger.Write(string.Format(CultureInfo.InvariantCulture, "License file bad : {0}", exception.Message), System.Diagnostics.TraceLevel.Error);
                    return retVal;
                }

                // TERMINATION
                retVal = true;
                return retVal;
            }
            finally
            {
                Logger.MethodEnd(nameSpaceClassMethod, retVal);
            }
        }

        /// <summary>
        /// check if disposed
        /// </summary>
        /// <exception cref="ObjectDisposedException">thrown if object is disposed</exception>
        private void ThrowIfDisposed()
        {
            if (true == this.disposed)
            {
                // THE LOCAL LICENSE PROVIDER HAS BEEN DISPOSED
                Logger.Write("attempted to use disposed LocalLicenseDataProvider object");
                throw new ObjectDisposedException("LocalLicenseDataProvider");
            }
        }

        /// <summary>
        /// check the status, error out if it is not good
        /// </summary>
        private void ThrowOnBadStatus()
        {
            // CHECK THE STATUS AND ACT ON IT
            switch (this.status)
            {
                default:
                    throw new Exceptions.LicensingException(Exceptions.LicensingErrorCode.Unknown, "An unknown error occurred.");
                case LicenseDataProviderState.Missing:
                    throw new Exceptions.LicensingException(Exceptions.LicensingErrorCode.MissingLicense, "License file missing.");
                case LicenseDataProviderState.Inaccessible:
                    throw new Exceptions.LicensingException(Exceptions.LicensingErrorCode.BadLicense, "License file inaccessible.");
                case LicenseDataProviderState.ChecksumFail:
                    throw new Exceptions.LicensingException(Exceptions.LicensingErrorCode.BadLicense, "License file bad checksum.");
                case LicenseDataProviderState.EncryptionFail:
                    throw new Exceptions.LicensingException(Exceptions.LicensingErrorCode.BadLicense, "License file bad encryption.");
                case LicenseDataProviderState.Bad:
                    throw new Exceptions.LicensingException(Exceptions.LicensingErrorCode.BadLicense, "License file does not make sense.");
                case LicenseDataProviderState.CLSNotLicensed:
                    throw new Exceptions.LicensingException(Exceptions.LicensingErrorCode.BadLicense,
                        "This CLS version is not licensed.");
                case LicenseDataProviderState.None:
                    throw new Exceptions.LicensingException(Exceptions.LicensingErrorCode.Unknown, "An unknown error occurred.");
                case LicenseDataProviderState.Initialising:
                case LicenseDataProviderState.Healthy:
                    return;
            }
        }

        /// <summary>
        /// Boolean flag to specify whether to decrypt a section
        /// </summary>
        private const bool dontEncrypt = false;
        /// <summary>
        /// boolean flag to specify whether to validate the section string
        /// </summary>
        private const bool dontValidate = false;

        /// <summary>
        /// Boolean flag to specify that the value is not optional
        /// </summary>
        private const bool notOptional = false;

        /// <summary>
        /// Dispose method
        /// </summary>
        /// <param name="disposing">dispose flag</param>
        private void Dispose(bool disposing)
        {
            const string nameSpaceClassMethod = "LocalLicenseDataProvider::Dispose(bool)";

            Logger.MethodStart(nameSpaceClassMethod);

            // ANY RE-ENTRY?
            if (false == this.disposed)
            {
                // IS THIS A MANAGED DISPOSE
                if (true == disposing)
                {
                    // ANY VALID MANAGED RESOURCES?
                    if (null != this.iniFileProcessor)
                    {
                        this.iniFileProcessor = null;
                    }
                }

                // INDICATE THIS CLASS IS DISPOSED
                this.disposed = true;
            }

            Logger.MethodEnd(nameSpaceClassMethod);
        }

        /// <summary>
        /// gets the ASCII bytes of the provided string
        /// </summary>
        /// <param name="str">string to create the bytes from</param>
        /// <returns>byte array</returns>
        private static byte[] GetHashBytes(string str)
        {
            return new ASCIIEncoding().GetBytes(str);
        }


        /// <summary>
        /// initialize encryption method - must happen before product name can be decrypted
        /// </summary>
        private void InitialiseEncryption()
        {
            const string nameSpaceClassMethod = "LocalLicenseDataProvider::InitialiseEncryption";
            Logger.MethodStart(nameSpaceClassMethod);
            try
            {

                // UPDATE THE STATUS
                this.status = LicenseDataProviderState.Initialising;

                // TO BE ABLE TO PARSE THE ENCRYPTED PART OF THE LICENSE WE NEED THE SLN - READ THE SLN
                this.sln = this.GetValue(LocalLicenseDataProvider.licenseSlnSectionTitle, LocalLicenseDataProvider.licenseSlnSectionPrefix, dontEncrypt, notOptional);

                // WE ALSO NEED THE PRODUCT NAME
                this.productName = this.GetValue(LocalLicenseDataProvider.licenseProductSectionTitle, LocalLicenseDataProvider.licenseProductSectionPrefix, dontEncrypt, notOptional);

                string encryptionPassKey;
                Enforcements enforcementFlags;

                if (!encryptionMap.ContainsKey(productName))
                {
                    const string error = "Didn't find encryption key";
                    Logger.Write(error, System.Diagnostics.TraceLevel.Error);
                    throw new Exceptions.LicensingException(
                        Exceptions.LicensingErrorCode.BadLicense, error);
                }

                encryptionPassKey = encryptionMap[productName];
                enforcementFlags = flagMap[productName];

                // INITIALISE THE ENCRYPTION PART OF THE SLK
                this.iniFileProcessor.InitEncryption(GetHashBytes(this.sln + encryptionPassKey), SLK.Cryptor.HashType.SHA1, SLK.Cryptor.EncryptionType.RC4);


                string editionString = this.GetValue(LocalLicenseDataProvider.licenseEditionSectionTitle, LocalLicenseDataProvider.licenseEditionSectionPrefix, true, notOptional);

                this.enforcementFlags = LocalLicenseDataProvider.GetEnforcementFlagsFromString(editionString) & enforcementFlags;
            }
            finally
            {
                Logger.MethodEnd(nameSpaceClassMethod);
            }
        }

        /// <summary>
        /// transform a string in the form "<some readable text> <some more readable text> <enforcement bitfield specified in hex>"
        /// </summary>
        /// <param name="enforcementString">string</param>
        /// <returns>result</returns>
        private static Enforcements GetEnforcementFlagsFromString(string enforcementString)
        {
            const string nameSpaceClassMethod = "LocalLicenseDataProvider::GetEnforcementFlagsFromString";
            Logger.MethodStart(nameSpaceClassMethod);

            // FIND THE COMMON PART OF THE FULL VALUE
            int offset = enforcementString.IndexOf("0x", StringComparison.OrdinalIgnoreCase);

            // VALIDATE THE RETURNED FORMAT
            if (-1 == offset)
            {
                Logger.MethodEnd(nameSpaceClassMethod, "Bad value");
                throw new ArgumentException("Invalid enforcement.");
            }

            // CONVERT THE VALUE INTO AN UINT STARTING AFTER THE 0x
            uint temp = uint.Parse(enforcementString.Substring(offset + 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);

            // DECLARE THE ENFORCEMENTS INSTANCE
            Enforcements retVal = 0;

            // RE-BUILD THE FLAGS
            foreach (Enforcements flag in Enum.GetValues(typeof(Enforcements)))
            {
                // PROCESS ALL FLAGS
                if (flag != 0)
                {
                    // IS THE VALUE SET?
                    if (1 == (temp & 0x01))
                    {
                        // WE HAVE A VALUE SO APPEND THE FLAG
                        retVal |= flag;
                    }

                    // MOVE ON THE NEXT BIT
                    temp >>= 1;
                }
            }

            Logger.MethodEnd(nameSpaceClassMethod, retVal);
            return retVal;
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// dispose method
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region ILicenseDataProvider Members

        /// <summary>
        /// get a section as an array
        /// </summary>
        /// <param name="sectionTitle">section name</param>
        /// <param name="encrypted">whether the section is encrypted or not</param>
        /// <returns>array of strings consisting of all the lines inside tihs section</returns>
        public ReadOnlyCollection<string> GetSection(string sectionTitle, bool encrypted)
        {
            return this.GetSection(sectionTitle, encrypted, true);
        }

        /// <summary>
        /// get a section as an array
        /// </summary>
        /// <param name="sectionTitle">section name</param>
        /// <param name="encrypted">whether the section is encrypted or not</param>
        /// <param name="performValidation">should the data retrieved from the license file be reported as an error if it does not contain the section?</param>
        /// <returns>array of strings consisting of all the lines inside tihs section</returns>
        public ReadOnlyCollection<string> GetSection(string sectionTitle, bool encrypted, bool performValidation)
        {
            const string nameSpaceClassMethod = "LocalLicenseDataProvider::GetSection";
            Logger.MethodStart(nameSpaceClassMethod);

            // PERFORM A STATUS CHECK
            this.ThrowOnBadStatus();

            this.ThrowIfDisposed();

            ReadOnlyCollection<string> retVal = null;
            try
            {
                try
                {
                    // RETRIEVE THE SECTION REQUESTED
                    retVal = new ReadOnlyCollection<string>((string[])this.iniFileProcessor.ReadData(sectionTitle, encrypted, performValidation));
                }
                catch (Exception exception)
                {
                    string message = string.Format(CultureInfo.InvariantCulture,
                        "Failed to read license section : {0} : {1}",
                        sectionTitle,
                        exception.Message
                        );
                    Logger.Write(message, System.Diagnostics.TraceLevel.Error);
                    throw new Exceptions.LicensingException(Exceptions.LicensingErrorCode.BadLicense, message);
                }

                // VALIDATE WE WERE ABLE TO READ THIS SECTION
                if (0 == retVal.Count)
                {
                    string message = string.Format(CultureInfo.InvariantCulture,
                        "Failed to read license section : {0}",
                        sectionTitle
                        );
                    Logger.Write(message, System.Diagnostics.TraceLevel.Error);
                    throw new Exceptions.LicensingException(Exceptions.LicensingErrorCode.BadLicense, message);
                }

                return retVal;
            }
            finally
            {
                Logger.MethodEnd(nameSpaceClassMethod, retVal);
            }
        }

        /// <summary>
        /// get a value from the license file
        /// </summary>
        /// <param name="sectionTitle">title of the section to clarify which section is sought</param>
        /// <param name="valuePrefix">string to check with at this point which will clarify which line from the section is sought</param>
        /// <param name="encrypted">is this section encrypted?</param>
        /// <param name="optional">Is this value optional</param>
        /// <returns>string - as requested</returns>
        public string GetValue(string sectionTitle, string valuePrefix, bool encrypted, bool optional)
        {
            const string nameSpaceClassMethod = "LocalLicenseDataProvider::GetValue";
            Logger.MethodStart(nameSpaceClassMethod, new object[] { sectionTitle, valuePrefix, encrypted, optional });

            // PERFORM A STATUS CHECK
            this.ThrowOnBadStatus();

            this.ThrowIfDisposed();

            // DEFAULT RETURN VALUE
            string retVal = "";

            try
            {
                // GET THE REQUESTED SECTION
                string[] sectionValue = (string[])this.iniFileProcessor.ReadData(sectionTitle, encrypted);

                // CHECK WE ACTUALLY READ THE SECTION
                if (0 == sectionValue.Length)
                {
                    // CHECK IF WE'RE OPTIONAL
                    if (optional)
                    {
                        Logger.MethodEnd(nameSpaceClassMethod);
                        return retVal;
                    }
                    else
                    {
                        Logger.Write("specified section not found", System.Diagnostics.TraceLevel.Error);
                        Logger.MethodEnd(nameSpaceClassMethod);
                        throw new Exceptions.LicensingException(Exceptions.LicensingErrorCode.BadLicense, "specified section not found");
                    }
                }
                else if (1 != sectionValue.Length)
                {
                    Logger.Write("specified section length longer than 1", System.Diagnostics.TraceLevel.Error);
                    Logger.MethodEnd(nameSpaceClassMethod);
                    throw new Exceptions.LicensingException(Exceptions.LicensingErrorCode.BadLicense,
                        "specified section length longer than 1");
                }

                // VALIDATE IT HAS THE VALUE PREFIX
                int slnOffset = sectionValue[0].IndexOf(valuePrefix, StringComparison.OrdinalIgnoreCase);
                if (-1 == slnOffset)
                {
                    Logger.Write("value prefix did not match", System.Diagnostics.TraceLevel.Error);
                    Logger.MethodEnd(nameSpaceClassMethod);
                    throw new Exceptions.LicensingException(Exceptions.LicensingErrorCode.BadLicense, "value prefix did not match");
                }

                // RETURN THE STRING
                retVal = sectionValue[0].Substring(slnOffset + valuePrefix.Length);

                Logger.MethodEnd(nameSpaceClassMethod, retVal);
                return retVal;
            }
            catch (Exception exception)
            {
                string message = "Failed to read [" + sectionTitle + "] section from license file '" + exception.Message + "'.";
                Logger.Write(message, System.Diagnostics.TraceLevel.Error);
                throw new Exceptions.LicensingException(Exceptions.LicensingErrorCode.BadLicense, message);
            }
        }

        /// <summary>
        /// gets an indication of whether license data has been successfully read
        /// </summary>
        public bool IsHealthy
        {
            get
            {
                return (LicenseDataProviderState.Healthy == this.status);
            }
        }

        /// <summary>
        /// provides the detailed information pertaining to the local license data provider if not healthy
        /// </summary>
        public LicenseDataProviderState Status
        {
            get
            {
                this.ThrowIfDisposed();

                return this.status;
            }
        }

        /// <summary>
        /// gets the license file checksum
        /// </summary>
        public string Checksum
        {
            get
            {
                using (Stream licenseFile = File.OpenRead(this.licenseFilePath))
                {
                    SHA1CryptoServiceProvider crypt = new SHA1CryptoServiceProvider();
                    return BitConverter.ToString(crypt.ComputeHash(licenseFile));
                }
            }
        }
        #endregion
    }
}
