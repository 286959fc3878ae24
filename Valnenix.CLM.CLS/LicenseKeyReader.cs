using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using Valnenix.CLM.CLS.Exceptions;
using Valnenix.CLM.SharedTypes;
using Valnenix.CLM.SharedTypes.PowerControlsAgents;
using Valnenix.CLM.SharedTypes.Rules;
using Valnenix.CLM.CLS.Interfaces;
using LannoNex.Diagnostics;
using Valnenix.SLK;

namespace Valnenix.CLM.CLS
{
    /// <summary>
    ///   Use this class to read the license code section information.
    /// </summary>
    public class LicenseKeyReader : LicenseReaderBase, ILicenseReader, IDisposable
    {
        #region Member Variables

        /// <summary>
        /// The license data provider used by this class.
        /// </summary>
        private ILicenseDataProvider dataProvider;

        /// <summary>
        /// Flag used to identify whether object has been disposed.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Encrypted license ID cache for this license key instance.
        /// </summary>
        private string encryptedLicenseIdCache;

        /// <summary>
        /// Online authorization flag cache for this license key instance.
        /// </summary>
        private bool licenseIsOnlineCache;

        #endregion

        #region Constructors

        /// <summary>
        ///   Constructor - this constructor takes a license data provider type as input.
        /// </summary>
        public LicenseKeyReader(ILicenseDataProvider licenseDataProvider, IAgentNameProvider agentNameProvider, IOemValidAgentChecker oemValidAgentChecker)
            : base(agentNameProvider, oemValidAgentChecker)
        {
            // The agent name provider is not passed to the log, only the data provider and OEM
            // checker.
            Logger.MethodStart(
                "LicenseKeyReader::LicenseKeyReader",
                licenseDataProvider,
                oemValidAgentChecker);

            // The reader takes ownership of the provider: Dispose(true) disposes it and clears the
            // field, so callers must not reuse the provider after disposing this reader.
            dataProvider = licenseDataProvider;
            // Set again after the base constructor, so the property holds this argument even if
            // the base assigns it differently.
            AgentNameProvider = agentNameProvider;

            Logger.MethodEnd("LicenseKeyReader::LicenseKeyReader");
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the license data provider used by this license key reader.
        /// </summary>
        /// <value>The license data provider.</value>
        public ILicenseDataProvider LicenseDataProvider
        {
            get
            {
                // Both property getters throw ObjectDisposedException after Dispose rather than
                // returning a null provider.
                ThrowIfDisposed();
                return dataProvider;
            }
        }

        /// <summary>
        /// Gets OemValidAgentChecker
        /// </summary>
        public IOemValidAgentChecker OemValidAgentChecker
        {
            get
            {
                ThrowIfDisposed();
                return OemAgentChecker;
            }
        }
        
        #endregion

        #region Public Methods

        /// <summary>
        /// Queries the attached data store to find if a given agent is licensed or not.
        /// </summary>
        /// <param name="agentId">The agent identifier.</param>
        /// <returns><c>true</c> if the agent is licensed; otherwise <c>false</c>.</returns>
        public override bool CheckAgentKey(PowerControlsAgent agentId)
        {
            Logger.MethodStart("LicenseKeyReader::CheckAgentKey", agentId);
            ThrowIfDisposed();

            // Initialize the return value
            bool licenseKeySaysAgentIsPresent = false;

            // Only LicensingException is caught here; a section value that fails to parse as a
            // ushort (FormatException or OverflowException) propagates to the caller instead of
            // yielding false.
            try
            {
                // Retrieve the string value that represents the collection of valid license keys
                ushort agentKeyValue =
                    Convert.ToUInt16(dataProvider.GetSection("Licensed Agents", true)[0]);

                // Get the numeric representation for this agent
                int agentKey = AgentNameProvider.GetNumericRepresentationForAgentID(agentId);

                // Perform a 'bitwise-and' operation the valid agent keys number, and the bit that represents
                // the numeric value for the string, agent ID. An agent without a bit (-1) is not licensed.
                licenseKeySaysAgentIsPresent = agentKey != -1 && (agentKeyValue & agentKey) != 0;
            }
            catch (LicensingException licensingException)
            {
                // On a licensing failure this logs the exception message as the method result,
                // then falls through to a second MethodEnd below, so the end is logged twice.
                Logger.MethodEnd("LicenseKeyReader::CheckAgentKey", licensingException.Message);

                licenseKeySaysAgentIsPresent = false;
            }
            // The logged result is always false, whatever the bit test found; the value returned
            // is licenseKeySaysAgentIsPresent.
            Logger.MethodEnd("LicenseKeyReader::CheckAgentKey", false);

            return licenseKeySaysAgentIsPresent;
        }

        /// <summary>
        /// Queries the data store to determine if a given version of CLS is licensed.
        /// </summary>
        /// <param name="clsVersion">The CLS version.</param>
        /// <returns></returns>
        public bool ClsVersionIsLicensed(string clsVersion)
        {
            // Always false: no CLS version is reported as licensed by this reader.
            return false;
        }

        /// <summary>
        /// Performs object tasks that call for disposal or resource cleanup.
        /// </summary>
        public void Dispose()
        {
            // Managed cleanup runs once; the disposed flag makes repeated calls harmless, and
            // SuppressFinalize skips finalization for this object.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Queries the attached data store to determine which agent in PowerControls goes with the key.
        /// </summary>
        /// <param name="agentKey">Key to query the agent name for.</param>
        /// <param name="agentName">Name of the matching agent.</param>
        /// <returns>true if an agent was found</returns>
        public bool GetAgentNameByKey(PowerControlsAgent agentKey, out string agentName)
        {
            return AgentInfo.GetAgentNameByKey(agentKey, AgentNameProvider, out agentName);
        }

        /// <summary>
        /// Retrieves the number of mailboxes that the license key says PowerControls EX is licensed to monitor.
        /// </summary>
        /// <param name="mailboxLimit">Count of the number of mailboxes that the holder of the license key is licensed for.</param>
        /// <param name="enforced">True if the limit is enforced.</param>
        /// <returns>
        /// A value indicating that the license key says whether or not the specified
        /// agent is present.
        /// </returns>
        public bool GetExchangeMailboxLimit(out int mailboxLimit, out bool enforced)
        {
            Logger.MethodStart("LicenseKeyReader::GetExchangeMailboxLimit");
            ThrowIfDisposed();

            // Initialize the return value
            bool returnValue = false;

            mailboxLimit = 0;
            enforced = false;

            // Any exception, including a non-numeric section or a value outside the int range,
            // resets both outputs to 0/false and returns false.
            try
            {
                // Retrieve the count for the number of mailboxes
                mailboxLimit = Convert.ToInt32(dataProvider.GetSection("Licensed Mailboxes", true)[0]);

                // Decide whether or not the enforcement flag is set, and update the output parameter
                enforced = Enforced(Enforcements.Mailboxes);

                // Set the return value to indicate success
                returnValue = true;
            }
            catch (Exception genericException)
            {
                mailboxLimit = 0;
                enforced = false;
                Logger.Write(genericException.Message);
            }
            finally
            {
                Logger.MethodEnd("LicenseKeyReader::GetExchangeMailboxLimit", returnValue);
            }
            return returnValue;
        }

        /// <summary>
        /// Gets the number of Exchange servers that are licensed to be monitored by PowerControls EX.
        /// </summary>
        /// <returns>
        /// A value indicating whether the number of Exchange servers could be retrieved.
        /// </returns>
        public bool GetExchangeServerCount(out int count, out bool enforced)
        {
            Logger.MethodStart("LicenseKeyReader::GetExchangeServerCount");
            ThrowIfDisposed();

            // Initialize the return value
            bool returnValue = false;

            count = 0;
            enforced = false;

            // The server count is always 0; only the enforcement flag is read, and the method
            // returns false even when that read succeeds.
            try
            {
                // Decide whether or not the enforcement flag is set, and update the output parameter
                enforced = Enforced(Enforcements.Servers);

                // Retrieve the count for the number of servers
                count = 0;
            }
            catch (Exception genericException)
            {
                Logger.Write(genericException.Message, System.Diagnostics.TraceLevel.Error);
            }
            finally
            {
                Logger.MethodEnd("LicenseKeyReader::GetExchangeServerCount", returnValue);
            }
            return returnValue;
        }

        /// <summary>
        /// Gets the name of the Exchange server for the given index (specified as input).
        /// If the index is out of bounds, this routine returns false.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="name">The name.</param>
        /// <returns>
        /// If the routine succeeds, this value represents the name of the Exchange server.
        /// </returns>
        public bool GetExchangeServerName(int index, out string name)
        {
            Logger.MethodStart("LicenseKeyReader::GetExchangeServerName");
            ThrowIfDisposed();

            // Initialize the return value
            bool returnValue = false;

            name = string.Empty;

            Logger.MethodEnd("LicenseKeyReader::GetExchangeServerName", returnValue);
            return returnValue;
        }

        /// <summary>
        /// Retrieves the number of Exchange servers that the license key says PowerControls EX is licensed to monitor.
        /// </summary>
        /// <param name="slots">Count of the number of slots that the holder of the license key is licensed for.</param>
        /// <returns>
        /// If the routine succeeds, it returns a value indicating the number of slots.
        /// </returns>
        public bool GetExchangeServerQuotaSlots(out int slots)
        {
            Logger.MethodStart("LicenseKeyReader::GetExchangeServerQuotaSlots");
            ThrowIfDisposed();

            // Initialize the return value
            bool returnValue = false;

            slots = 0;

            Logger.MethodEnd("LicenseKeyReader::GetExchangeServerQuotaSlots", returnValue);
            return returnValue;
        }

        /// <summary>
        /// Gets the HASP key identifier.
        /// </summary>
        /// <returns>A value indicating whether the identifier could be retrieved.</returns>
        public bool GetHaspKeyId(out string id)
        {
            Logger.MethodStart("LicenseKeyReader::GetHaspKeyId");
            ThrowIfDisposed();

            // Initialize the return value
            bool returnValue = false;

            id = string.Empty;

            Logger.MethodEnd("LicenseKeyReader::GetHaspKeyId", returnValue);
            return returnValue;
        }

        /// <summary>
        /// Gets the count of SQL instances that the license key says PowerControls SQL Server Services is
        /// licensed to monitor.
        /// </summary>
        /// <param name="licensedSqlInstances">Count of the number of SQL databases allowed (null if unlimited)</param>
        /// <returns>
        /// True if the count could be retrieved.
        /// </returns>
        public bool GetLicensedSqlInstanceCount(out int? licensedSqlInstances)
        {
            Logger.MethodStart("LicenseKeyReader::GetLicensedSqlInstanceCount");
            ThrowIfDisposed();

            bool returnValue = false;

            licensedSqlInstances = null;

            Logger.MethodEnd("LicenseKeyReader::GetLicensedSqlInstanceCount", returnValue);
            return returnValue;
        }

        /// <summary>
        /// Gets the license ID from the license string.
        /// </summary>
        /// <param name="licenseId">The license ID from the license string.</param>
        /// <param name="enforced">Flag that indicates whether the Online Validation is enforced.</param>
        /// <returns>Flag that indicates whether the ID was successfully retrieved.</returns>
        public bool GetLicenseId(out string licenseId, out bool enforced)
        {
            // Unlike most members, this method does not check for disposal, so after Dispose the
            // null provider surfaces as an exception caught below.
            Logger.MethodStart("LicenseKeyReader:GetLicenseId");

            bool result = false;
            licenseId = string.Empty;
            enforced = false;

            // Check that the expected license ID and security flag are cached. This optimization is
            // required because retrieving the license ID from the license string is an expensive process.
            if (!string.IsNullOrEmpty(encryptedLicenseIdCache))
            {
                result = true;
                enforced = licenseIsOnlineCache;
                licenseId = encryptedLicenseIdCache;
                Logger.MethodEnd("LicenseKeyReader:GetLicenseId");
                return result;
            }

            try
            {
                // Only the hardware key provider has an encrypted license ID; for other providers
                // licenseId stays empty but the method can still succeed.
                if (dataProvider is LicenseKeyDataProvider)
                {
                    // Retrieve the license ID from the device.
                    licenseId = ((LicenseKeyDataProvider)dataProvider).GetEncryptedLicenseID();
                }

                // Online validation counts as enforced only when the section's first value is
                // exactly "1".
                enforced =
                    Convert.ToBoolean(dataProvider.GetSection("Online Authorization", true)[0] == "1");
                // Cache is written only after both reads succeed, so a failed read never leaves a
                // half-filled cache.
                licenseIsOnlineCache = enforced;
                encryptedLicenseIdCache = licenseId;
                result = true;
            }
            catch (Exception exception)
            {
                licenseId = string.Empty;
                enforced = false;

                Logger.Write(exception.Message, System.Diagnostics.TraceLevel.Error);
            }
            finally
            {
                Logger.MethodEnd("LicenseKeyReader:GetLicenseId", result);
            }

            return result;
        }

        /// <summary>
        /// Retrieves the list of agents that the license key says is valid.
        /// </summary>
        /// <param name="listOfAgents">The list of agents.</param>
        /// <returns>
        /// True if the list of agents was retrievable.
        /// </returns>
        public bool GetListOfAgents(out ReadOnlyCollection<string> listOfAgents)
        {
            Logger.MethodStart("LicenseKeyReader:GetListOfAgents");

            bool returnValue = false;
            listOfAgents = null;

            try
            {
                // Retrieve the string value that represents the collection of valid license keys
                ushort licensedAgents =
                    Convert.ToUInt16(dataProvider.GetSection("Licensed Agents", true)[0]);

                // Convert the list of licensed agents into a collection of strings
                listOfAgents = TranslateLicensedAgentsToStrings(licensedAgents);
                // A section value of 0 gives an empty collection and still returns true.
                returnValue = true;
            }
            catch (Exception)
            {
                listOfAgents = null;
            }
            finally
            {
                Logger.MethodEnd("LicenseKeyReader:GetListOfAgents", returnValue);
            }
            return returnValue;
        }


        /// <summary>
        /// Gets the status for PCEW (Exchange Web Connection) agents.
        /// </summary>
        /// <returns>Collection of Powercontrols agent names and status.</returns>
        public ReadOnlyCollection<string> GetPcewAgentNamesAndStatus()
        {
            Logger.MethodStart("LicenseKeyReader::GetPcewAgentNamesAndStatus");
            ThrowIfDisposed();

            var names = new List<string>();

            Logger.MethodEnd("LicenseKeyReader::GetPcewAgentNamesAndStatus", names);
            return names.AsReadOnly();
        }
        
        /// <summary>
        /// Gets the status for PCEX (Exchange) agents.
        /// </summary>
        /// <returns>
        /// Collection of Powercontrols agent names and status.
        /// </returns>
        public ReadOnlyCollection<string> GetPcexAgentNamesAndStatus(Func<PowerControlsAgent, bool, bool> AgentChecker = null)
        {
            Logger.MethodStart("LicenseKeyReader::GetPcexAgentNamesAndStatus");
            ThrowIfDisposed();

            var names = GetAgentNamesWithStatus(
                new AgentInfo(AgentNameProvider.GetAgentName(PowerControlsAgent.Pcex), PowerControlsAgent.Pcex),
                GetPcexAgents(),
                AgentChecker);

            Logger.MethodEnd("LicenseKeyReader::GetPcexAgentNamesAndStatus", names);
            return names.AsReadOnly();
        }

        /// <summary>
        /// Gets the status for PCSP (SharePoint) agents.
        /// </summary>
        /// <returns>Collection of Powercontrols agent names and status.</returns>
        public ReadOnlyCollection<string> GetPcspAgentNamesAndStatus()
        {
            Logger.MethodStart("LicenseKeyReader::GetPcspAgentNamesAndStatus");
            ThrowIfDisposed();

            var names = GetAgentNamesWithStatus(
                new AgentInfo(AgentNameProvider.GetAgentName(PowerControlsAgent.Pcsp), PowerControlsAgent.Pcsp),
                GetPcspAgents());

            Logger.MethodEnd("LicenseKeyReader::GetPcspAgentNamesAndStatus", names);
            return names.AsReadOnly();
        }
        /// <summary>
        /// Gets the status for PCSQL (SQL Server) agents.
        /// </summary>
        /// <returns>Collection of Powercontrols agent names and status.</returns>
        public ReadOnlyCollection<string> GetPcSqlAgentNamesAndStatus()
        {
            Logger.MethodStart("LicenseKeyReader::GetPcspAgentNamesAndStatus");
            ThrowIfDisposed();

            var names = GetAgentNamesWithStatus(
                new AgentInfo(AgentNameProvider.GetAgentName(PowerControlsAgent.Pcsql), PowerControlsAgent.Pcsql),
                GetPcSqlAgents());

            Logger.MethodEnd("LicenseKeyReader::GetPcspAgentNamesAndStatus", names);
            return names.AsReadOnly();
        }
        

        /// <summary>
        /// Gets the name of the product from the license key.
        /// </summary>
        /// <param name="name">The name for the product.</param>
        /// <returns>A value indicating that the license key can be read.</returns>
        public bool GetProductName(out string name)
        {
            // Logged under the file name rather than a method name, unlike the other members.
            Logger.MethodStart("LicenseKeyReader.cs");
            ThrowIfDisposed();

            // Initialize the return value
            bool success = false;

            name = string.Empty;

            try
            {
                name = dataProvider.ProductName;
                success = true;
            }
            catch (Exception genericException)
            {
                Logger.Write("Unable to read the product name from the key: " + genericException.Message, System.Diagnostics.TraceLevel.Error);
            }
            finally
            {
                Logger.MethodEnd("LicenseKeyReader.cs", success);
            }
            return success;
        }

        /// <summary>
        /// Gets the seat limit for the seat count based product.
        /// </summary>
        /// <param name="seatLimit">
        /// The maximum seat limit returned from the license key.
        /// </param>
        /// <param name="enforced">
        /// The enforcement flag returned.
        /// </param>
        /// <returns>
        /// Returns true of the seat limit setting could be retrieved.
        /// </returns>
        public bool GetSeatLimit(out int seatLimit, out bool enforced)
        {
            Logger.MethodStart("LicenseKeyReader::GetSeatLimit");
            ThrowIfDisposed();

            seatLimit = 0;
            enforced = false;
            // Always succeeds with a limit of 0 and no enforcement.
            bool returnValue = true;

            Logger.MethodEnd("LicenseKeyReader::GetSeatLimit", returnValue);
            return returnValue;
        }

        /// <summary>
        /// Retrieves the number of SharePoint databases that the license key says PowerControls EX is licensed to monitor.
        /// </summary>
        /// <param name="count">Count of the number of databases that the holder of the license key is licensed for.</param>
        /// <param name="enforced">That represents the enforcement flag</param>
        /// <returns>
        /// True if the database enforcement flag is not set.
        /// </returns>
        public bool GetSharePointDatabaseCount(out int count, out bool enforced)
        {
            Logger.MethodStart("LicenseKeyReader::GetSharePointDatabaseCount");
            ThrowIfDisposed();

            // Initialize the return value
            count = 0;
            enforced = false;
            bool returnValue = false;

            // Returns true only when database enforcement is off; when it is on, enforced is true,
            // count stays 0 and the method returns false.
            try
            {
                // Decide whether or not the enforcement flag is set, and update the output parameter
                if (!Enforced(Enforcements.Databases))
                {
                    Logger.Write("Database enforcement flag is not set.", System.Diagnostics.TraceLevel.Info);
                    returnValue = true;
                }
                else
                {
                    enforced = true;

                    count = 0;
                }
            }
            catch (LicensingException licensingException)
            {
                Logger.Write(licensingException.Message, System.Diagnostics.TraceLevel.Error);
            }
            finally
            {
                Logger.MethodEnd("LicenseKeyReader::GetSharePointDatabaseCount", returnValue);
            }
            return returnValue;
        }

        /// <summary>
        /// Gets the database GUID for the given index (specified as input).
        /// If the index is out of bounds, this routine returns false.
        /// </summary>
        /// <param name="index">The index for the database guid.</param>
        /// <param name="identifier">The GUID for the database.</param>
        /// <returns>
        /// True when it succeeds in retrieving the correct database name.
        /// </returns>
        public bool GetSharePointDatabaseGuid(int index, out string identifier)
        {
            Logger.MethodStart("LicenseKeyReader:GetSharePointDatabaseGuid", index);
            ThrowIfDisposed();
            bool returnValue = false;

            identifier = string.Empty;

            // Returns without logging MethodEnd, so the start entry has no matching end.
            return returnValue;
        }

        /// <summary>
        /// Gets the database name for the given index (specified as input).
        /// </summary>
        /// <param name="index">The index for the database name.</param>
        /// <param name="name">The database name.</param>
        /// <returns>
        /// True when it succeeds in retrieving the correct database name.
        /// </returns>
        public bool GetSharePointDatabaseName(int index, out string name)
        {
            Logger.MethodStart("LicenseKeyReader:GetSharePointDatabaseName", index);
            ThrowIfDisposed();

            // Initialize the return value
            bool returnValue = false;

            name = string.Empty;

            Logger.MethodEnd("LicenseKeyReader:GetSharePointDatabaseName", returnValue);
            return returnValue;
        }

        /// <summary>
        /// Retrieves the number of SharePoint databases that the license key says PowerControls EX
        /// is licensed to monitor.
        /// </summary>
        /// <param name="slots">Count of the number of slots that the holder of the license key is licensed for.</param>
        /// <returns>
        /// Returns true if the count could be determined.
        /// </returns>
        public bool GetSharePointDbaseQuotaSlots(out int slots)
        {
            Logger.MethodStart("LicenseKeyReader:GetSharePointDbaseQuotaSlots");
            ThrowIfDisposed();

            // Initialize the return value
            bool returnValue = false;

            slots = 0;

            Logger.MethodEnd("LicenseKeyReader:GetSharePointDbaseQuotaSlots", returnValue);
            return returnValue;
        }

        /// <summary>
        /// Gets the terabyte limit for SharePoint.
        /// </summary>
        /// <param name="terabyteLimit">The terabyte limit.</param>
        /// <param name="enforced">The enforcement flag.</param>
        /// <returns>A value indicating whether the data could be read from the key.</returns>
        public bool GetSharePointTerabyteLimit(out decimal terabyteLimit, out bool enforced)
        {
            Logger.MethodStart("LicenseKeyReader::GetSharePointTerabyteLimit");
            ThrowIfDisposed();

            // Initialize the return value
            terabyteLimit = 0.0M;
            enforced = false;
            bool returnValue = false;

            try
            {
                enforced = Enforced(Enforcements.Terabytes);
                returnValue = true;

                // Returns true as soon as the flag is read; terabyteLimit always stays 0 and the
                // finally block still logs the result.
                return true;
            }
            catch (LicensingException licensingException)
            {
                Logger.Write(licensingException.Message, System.Diagnostics.TraceLevel.Error);
            }
            finally
            {
                Logger.MethodEnd("LicenseKeyReader::GetSharePointTerabyteLimit", returnValue);
            }
            return returnValue;
        }

        /// <summary>
        /// Gets the sln.
        /// </summary>
        /// <param name="sln">
        /// The sln.
        /// </param>
        /// <returns>
        /// A value indicating the operation was a success
        /// </returns>
        public bool GetSln(out string sln)
        {
            Logger.MethodStart("LicenseKeyReader:GetSln");
            // Always true with an empty value and no MethodEnd log entry.
            bool returnValue = true;

            sln = string.Empty;

            return returnValue;
        }

        /// <summary>
        /// Gets the license's start date.
        /// </summary>
        /// <param name="startDateUtc">Out param that holds the start date expressed.</param>
        /// <returns>True if start date can be determined.</returns>
        public bool GetStartDate(out DateTime startDateUtc)
        {
            Logger.MethodStart("LicenseKeyReader:GetStartDate");

            bool returnValue = false;

            // Default when the start date is not enforced or cannot be parsed.
            startDateUtc = DateTime.MinValue.ToUniversalTime();

            // Section reads here are outside the try, so any exception they throw propagates to
            // the caller.
            string value = dataProvider.GetSection("Licensed Subscription Enforcement", true)[0];
            if (value == "1")
            {
                string start = dataProvider.GetSection("License Start Date", true)[0];
                try
                {
                    // The section is read a second time rather than parsing start; a value out of
                    // the Int64 range throws OverflowException, which is not caught.
                    long numericStart = Convert.ToInt64(dataProvider.GetSection("License Start Date", true)[0]);

                    LicenseCodeSectionInfo info = LicenseCodeProcessor.GetCodeSectionInfo(
                        "License Start Date");

                    // The section's "not defined" code maps to DateTime.MinValue; otherwise the
                    // number is a Windows file time (100 ns ticks since 1601), converted from
                    // local time to UTC.
                    startDateUtc = numericStart.ToString() == info.CodeNotDefinedValue
                                       ? DateTime.MinValue
                                       : DateTime.FromFileTime(numericStart).ToUniversalTime();

                    returnValue = true;
                }
                catch (FormatException formatException)
                {
                    Logger.Write(string.Format(CultureInfo.InvariantCulture, "Failed to parse start date value {0}, : {1}", start, formatException.Message), System.Diagnostics.TraceLevel.Error);
                }
            }

            Logger.MethodEnd("LicenseKeyReader:GetStartDate", returnValue);
            return returnValue;
        }

        /// <summary>
        /// Gets the subscription length.
        /// </summary>
        /// <param name="subscriptionLength">Length of the subscription, in days.</param>
        /// <param name="subscriptionIsUnlimited">Flag that indicates the subscription length is unlimited when true.</param>
        /// <param name="subscriptionIsDefault">Flag that indicates the subscription length is the default when true.</param>
        /// <returns>
        /// True if subscription length can be determined.
        /// </returns>
        public bool GetSubscriptionLength(out uint subscriptionLength, out bool subscriptionIsUnlimited, out bool subscriptionIsDefault)
        {
            string methodIdentifier = @"LicenseKeyReader:GetSubscriptionLength";
            Logger.MethodStart(methodIdentifier);

            bool returnValue = false;
            subscriptionLength = 0;
            subscriptionIsUnlimited = false;
            subscriptionIsDefault = false;

            try
            {
                // True when subscription enforcement is NOT set, so an empty subscription only
                // counts as unlimited when that flag is clear.
                bool enforceStart = !Enforced(Enforcements.Subscription);

                bool subscriptionEnforcement =
                    dataProvider.GetSection("Licensed Subscription Enforcement", true)[0] == "1";

                // Retrieve the string representation of the subscription length.
                string subscription =
                    dataProvider.GetSection("Licensed Subscription", true)[0];

                // Get the information about the section's code - this includes whether
                // the license check is valid, and if valid, what the "default" value
                // should be (the value that we'll use if the license code indicates that
                // the section isn't defined.
                LicenseCodeSectionInfo info = LicenseCodeProcessor.GetCodeSectionInfo(
                    "Licensed Subscription");

                // Unlimited when the key does not enforce subscriptions at all, or when it is
                // enforced but the length is empty and the enforcement flag is clear.
                if (!subscriptionEnforcement || (enforceStart && string.IsNullOrEmpty(subscription)))
                {
                    subscriptionLength = 0;
                    subscriptionIsUnlimited = true;

                    Logger.MethodEnd(methodIdentifier, "Optional subscription length is unspecified.");
                    returnValue = true;
                }
                else
                {
                    // The "not defined" code gives length 0 without setting the unlimited flag; a
                    // non-numeric value throws and is rethrown to the caller.
                    subscriptionLength =
                        subscription == info.CodeNotDefinedValue ? 0 : Convert.ToUInt32(subscription);
                    returnValue = true;
                }
            }
            catch (Exception)
            {
                // Rethrown unchanged, so no failure is reported through the return value.
                throw;
            }

            Logger.MethodEnd(methodIdentifier, returnValue);

            return returnValue;
        }

        /// <summary>
        /// Determines whether [is CLS enabled].
        /// </summary>
        /// <param name="clsEnabled">
        /// if set to <c>true</c> [CLS enabled].
        /// </param>
        /// <returns>
        ///   <c>true</c> if [is CLS enabled]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsClsEnabled(out bool clsEnabled)
        {
            Logger.MethodStart("LicenseKeyReader:IsClsEnabled");
            bool returnValue = false;

            clsEnabled = false;

            try
            {
                // Initialize the return value
                clsEnabled = false;
                returnValue = true;
            }
            catch (Exception genericException)
            {
                Logger.Write(genericException.Message, System.Diagnostics.TraceLevel.Error);
            }
            finally
            {
                Logger.MethodEnd("LicenseKeyReader:IsClsEnabled", returnValue);
            }
            return returnValue;
        }

        /// <summary>
        /// Returns true if any of the passed in enforcement flags is set
        /// in the enforcement configuration of the data provider.
        /// </summary>
        public bool Enforced(Enforcements enforcements)
        {
            // True if any one of the combined flags is set, not all of them; Enforcements.None
            // always gives false.
            return (dataProvider.Enforcement & enforcements) != Enforcements.None;
        }

        public string GetSaltForGuidHash()
        {
            // Non-key providers yield an empty salt, so hashes built with it differ from those
            // made with a hardware key.
            if (dataProvider is LicenseKeyDataProvider == false)
            {
                return string.Empty;
            }
            
            // "N" format gives 32 hex digits without hyphens or braces.
            return ((LicenseKeyDataProvider)dataProvider).GetLicenseID().ToString("N");
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// This routine gets a collection of string representing
        /// the licensed agents specified in the input parameter.
        /// </summary>
        /// <param name="licensedAgents">Licensed agents.</param>
        /// <returns>Collection of licensed agents as strings.</returns>
        private ReadOnlyCollection<string> TranslateLicensedAgentsToStrings(ushort licensedAgents)
        {
            // Allocate a new, empty vector to hold the result.
            var vectorToReturn = new List<string>();

            // Cast the ushort to a type specific to this method for clarity of intention.
            var agentsNumericRepresentation = (ExchangeAgentsNumericRepresentation)licensedAgents;

            // Get the array of valid values for the bit-checking operation.
            var valueList =
                (ExchangeAgentsNumericRepresentation[])
                Enum.GetValues(typeof(ExchangeAgentsNumericRepresentation));


            // Walk through each of the values in the array, doing a bit check
            // to see if this value is present in the license key.
            foreach (ExchangeAgentsNumericRepresentation value in valueList)
            {
                // The "All" value is excepted for this case.
                if (value != ExchangeAgentsNumericRepresentation.All
                    && (agentsNumericRepresentation & value) != 0)
                {
                    // Get the name for this agent id, and add it to the vector.
                    vectorToReturn.Add(AgentNameProvider.GetAgentNameForKey(value));
                }
            }
            return new ReadOnlyCollection<string>(vectorToReturn);
        }

        /// <summary>
        /// Method that disposes of instance objects.
        /// </summary>
        /// <param name="disposing">if set to <c>true</c> if [disposing].</param>
        private void Dispose(bool disposing)
        {
            Logger.MethodStart("LicenseKeyReader::Dispose(bool)");
            if (!disposed)
            {
                // The provider is disposed only on the explicit Dispose path; the disposed flag is
                // set either way so later calls throw.
                if (disposing && dataProvider != null)
                {
                    // Dispose of our closed data provider
                    dataProvider.Dispose();
                    dataProvider = null;
                }
                disposed = true;
            }
            Logger.MethodEnd("LicenseKeyReader::Dispose(bool)");
        }

        /// <summary>
        /// Throws an exception if the current object is disposed.
        /// </summary>
        private void ThrowIfDisposed()
        {
            // Logs before throwing so use-after-dispose shows up in the trace as well.
            if (disposed)
            {
                Logger.Write("Attempted to use disposed LicenseKeyReader object");
                throw new ObjectDisposedException("LicenseKeyReader");
            }
        }

        #endregion
    }
}
