/*
 * License reader used when there is no license. Every ILicenseReader query gets a fixed answer:
 * true means the fixed values in the out parameters are the result, and false means the item is
 * not available. The agent status lists go through the base GetAgentNamesWithStatus, where
 * CheckAgentKey always answers false, so every valid agent is listed with the inactive prefix
 * unless the caller supplies its own checker.
 */
namespace Valnenix.CLM.CLS
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    using Valnenix.CLM.CLS.Interfaces;
    using Valnenix.CLM.SharedTypes.PowerControlsAgents;
    using Valnenix.CLM.SharedTypes.Rules;
    using LannoNex.Diagnostics;

    /// <summary>
    /// The no-license license reader :)
    /// </summary>
    public class NoLicenseReader : LicenseReaderBase, ILicenseReader
    {
        private bool _disposed;
        private ClientIdentifier _clientIdentifier;

        /// <summary>
        /// Create a new NoLicenseReader object.
        /// </summary>
        /// <param name="agentNameProvider">This object will provide agent names based on the compiled code variant.</param>
        /// <param name="oemValidAgentChecker">This provides a mechanism for OEM applications to validate agents.</param>
        /// <param name="clientIdentifier">This provides a mechanism to get the current application name.</param>
        public NoLicenseReader(IAgentNameProvider agentNameProvider, IOemValidAgentChecker oemValidAgentChecker, ClientIdentifier clientIdentifier)
            : base(agentNameProvider, oemValidAgentChecker)
        {
            // Used only by GetProductName.
            this._clientIdentifier = clientIdentifier;
        }

        private void Dispose(bool disposing)
        {
            Logger.MethodStart(@"NoLicenseReader::Dispose(bool)");

            if (!this._disposed)
            {
                // Only sets the flag; no member of this reader checks it.
                this._disposed = true;
            }

            Logger.MethodEnd(@"NoLicenseReader::Dispose(bool)");
        }

        #region ILicenseReader Members
        /// <summary>
        /// Returns a new NoLicenseDataProvider object.
        /// </summary>
        public ILicenseDataProvider LicenseDataProvider
        {
            // A new provider is created on every read, and each one is separate from the others.
            get { return new NoLicenseDataProvider(); }
        }

        /// <summary>
        /// Returns the oem valid agent checker object. This allows applications bottom layer to determine
        /// if a given license file contained information about a given agent.
        /// </summary>
        public IOemValidAgentChecker OemValidAgentChecker
        {
            // Exposes the checker that was given to the base constructor.
            get { return this.OemAgentChecker; }
        }

        /// <summary>
        /// Returns the undecorated application name and version.
        /// </summary>
        /// <param name="name">The application name and version.</param>
        /// <returns>Always true.</returns>
        public bool GetProductName(out string name)
        {
            // The name comes from the client identifier, not from any license data.
            name = this._clientIdentifier.UndecoratedApplicationNameAndVersion;
            return true;
        }

        /// <summary>
        /// Instantly returns false
        /// </summary>
        /// <param name="sln">Empty string always returned</param>
        /// <returns>False because licenses are not supported.</returns>
        public bool GetSln(out string sln)
        {
            sln = @"";
            return false;
        }

        /// <summary>
        /// Returns "now" as the start date.
        /// </summary>
        /// <param name="startDateUtc">Start date.</param>
        /// <returns>Always true.</returns>
        public bool GetStartDate(out System.DateTime startDateUtc)
        {
            // Reads the clock on every call, so the reported start moves with time.
            startDateUtc = DateTime.Now;
            return true;
        }

        /// <summary>
        /// Returns 30,false,false
        /// </summary>
        /// <param name="subscriptionLength">Returned as 30</param>
        /// <param name="subscriptionIsUnlimited">Always false</param>
        /// <param name="subscriptionIsDefault">Always false</param>
        /// <returns>Always true.</returns>
        public bool GetSubscriptionLength(out uint subscriptionLength, out bool subscriptionIsUnlimited, out bool subscriptionIsDefault)
        {
            // A fixed length of 30 that is reported as neither unlimited nor default.
            subscriptionLength = 30;
            subscriptionIsUnlimited = false;
            subscriptionIsDefault = false;
            return true;
        }

        /// <summary>
        /// Returns 0, false
        /// </summary>
        /// <param name="mailboxLimit">Always returned as 0</param>
        /// <param name="enforced">Always returned as false</param>
        /// <returns>Always returned as true</returns>
        public bool GetExchangeMailboxLimit(out int mailboxLimit, out bool enforced)
        {
            // Zero is reported as a real value, since the method returns true.
            mailboxLimit = 0;
            enforced = false;
            return true;
        }

        /// <summary>
        /// Always returns 0, false
        /// </summary>
        /// <param name="terabyteLimit">Zero always returned</param>
        /// <param name="enforced">False always returned</param>
        /// <returns>Always true</returns>
        public bool GetSharePointTerabyteLimit(out decimal terabyteLimit, out bool enforced)
        {
            // Same fixed pattern as the mailbox limit: zero, not enforced, returned as true.
            terabyteLimit = 0;
            enforced = false;
            return true;

        }

        /// <summary>
        /// Always returns 0, false, false.
        /// </summary>
        /// <param name="seatLimit">Zero always returned</param>
        /// <param name="enforced">False always returned</param>
        /// <returns>Always false</returns>
        public bool GetSeatLimit(out int seatLimit, out bool enforced)
        {
            // Unlike the other limit getters this returns false, though the out parameters are
            // still set to zero and false.
            seatLimit = 0;
            enforced = false;
            return false;
        }

        /// <summary>
        /// Always Returns 0, false
        /// </summary>
        /// <param name="count">Zero always returned</param>
        /// <param name="enforced">False always returned</param>
        /// <returns>True</returns>
        public bool GetExchangeServerCount(out int count, out bool enforced)
        {
            // Zero servers and not enforced, returned as true.
            count = 0;
            enforced = false;
            return true;
        }

        /// <summary>
        /// Always returns empty string
        /// </summary>
        /// <param name="index">Not Used</param>
        /// <param name="name">Empty String</param>
        /// <returns>False Always</returns>
        public bool GetExchangeServerName(int index, out string name)
        {
            // The index is ignored and no name exists for any index.
            name = string.Empty;
            return false;
        }

        /// <summary>
        /// Always Returns 0, false
        /// </summary>
        /// <param name="count">Zero always returned</param>
        /// <param name="enforced">False always returned</param>
        /// <returns>Always true</returns>
        public bool GetSharePointDatabaseCount(out int count, out bool enforced)
        {
            // Zero databases and not enforced, returned as true.
            count = 0;
            enforced = false;
            return true;
        }

        /// <summary>
        /// Always returns empty string
        /// </summary>
        /// <param name="index">Not used</param>
        /// <param name="name">Empty String</param>
        /// <returns>False always</returns>
        public bool GetSharePointDatabaseName(int index, out string name)
        {
            // The index is ignored, so every index returns false with an empty name.
            name = string.Empty;
            return false;
        }

        /// <summary>
        /// This is purely an SPD concept, as such, we can't get the sql guid values from the classic
        /// power controls.
        /// </summary>
        public bool GetSharePointDatabaseGuid(int index, out string identifier)
        {
            // The index is ignored, so every index returns false with an empty identifier.
            identifier = string.Empty;
            return false;
        }

        /// <summary>
        /// Returns false and empty string not applicable for this license type
        /// </summary>
        /// <param name="id">Empty string always returned</param>
        /// <returns>Always False</returns>
        public bool GetHaspKeyId(out string id)
        {
            // No key id exists, so the result is empty and false.
            id = string.Empty;
            return false;
        }

        /// <summary>
        /// Always returns an empty list of agents.
        /// </summary>
        /// <param name="listOfAgents">Empty list always returned</param>
        /// <returns>Always true</returns>
        public bool GetListOfAgents(out System.Collections.ObjectModel.ReadOnlyCollection<string> listOfAgents)
        {
            // A new empty list is made on each call, wrapped read-only.
            var result = new List<string>();
            listOfAgents = result.AsReadOnly();
            return true;
        }

        /// <summary>
        /// Always returns false
        /// </summary>
        /// <param name="agentId">Agent ID</param>
        /// <returns>False</returns>
        public override bool CheckAgentKey(PowerControlsAgent agentId)
        {
            // Every agent counts as unlicensed, and the base status lists rely on this when no
            // checker is passed.
            return false;
        }

        /// <summary>
        /// Returns false, always. Not applicable for no license.
        /// </summary>
        /// <param name="clsEnabled">Always false</param>
        /// <returns>True always returned</returns>
        public bool IsClsEnabled(out bool clsEnabled)
        {
            // True reports that the answer was determined; the answer itself is false.
            clsEnabled = false;
            return true;
        }

        /// <summary>
        /// Always returns false. Since this is the CLS, no version of the CLS is licensed.
        /// </summary>
        /// <param name="clsVersion">Version is ignored.</param>
        /// <returns>Always False.</returns>
        public bool ClsVersionIsLicensed(string clsVersion)
        {
            // The version argument is ignored.
            return false;
        }

        /// <summary>
        /// Always returns false. Not applicable for this variant.
        /// </summary>
        /// <param name="slots">Zero always returned</param>
        /// <returns>False always.</returns>
        public bool GetExchangeServerQuotaSlots(out int slots)
        {
            // No slots exist, so the count is zero and the method returns false.
            slots = 0;
            return false;
        }

        /// <summary>
        /// Always returns false. Not applicable for this variant.
        /// </summary>
        /// <param name="slots">Zero alway returned.</param>
        /// <returns>False always returned</returns>
        public bool GetSharePointDbaseQuotaSlots(out int slots)
        {
            // As with the quota slots above: zero and false.
            slots = 0;
            return false;
        }

        /// <summary>
        /// Always returns an empty license id. No license id for NoLicenseDataProvider.
        /// </summary>
        /// <param name="licenseId">Empty String</param>
        /// <param name="enforced">False</param>
        /// <returns>True because it can never default</returns>
        public bool GetLicenseId(out string licenseId, out bool enforced)
        {
            // Returns true with an empty id that is not enforced.
            licenseId = string.Empty;
            enforced = false;
            return true;
        }


        /// <summary>
        /// Adds a list of agent names based on the name provider that is set in the constructor.
        /// </summary>
        /// <param name="AgentChecker">Optional function used to check whether an agent is enabled.</param>
        /// <returns>List of agent names with status.</returns>
        public ReadOnlyCollection<string> GetPcexAgentNamesAndStatus(Func<PowerControlsAgent, bool, bool> AgentChecker = null)
        {
            Logger.MethodStart("NoLicenseReader::GetPcexAgentNamesAndStatus");
            // The list starts with the PcexUmbrella entry, followed by the sorted PCEX agents that
            // are valid in the variant. Without AgentChecker each entry carries
            // AgentInactivePrefix; a supplied checker is called with forceClearingCache false.
            var results = GetAgentNamesWithStatus(new AgentInfo(this.AgentNameProvider.GetAgentName(PowerControlsAgent.PcexUmbrella), PowerControlsAgent.PcexUmbrella), this.GetPcexAgents(), AgentChecker, false);
            Logger.MethodEnd("NoLicenseReader::GetPcexAgentNamesAndStatus", results);
            return results.AsReadOnly();
        }

        /// <summary>
        /// Returns a list data consisting of a the PCSQL agent names and YES or NO for enabled disabled status
        /// </summary>
        /// <returns>List of agent names with status.</returns>
        public ReadOnlyCollection<string> GetPcSqlAgentNamesAndStatus()
        {
            Logger.MethodStart("NoLicenseReader::GetPcSqlAgentNamesAndStatus");
            // No checker is passed, so CheckAgentKey marks every listed agent inactive; the result
            // is copied into a new list before wrapping.
            List<string> results = new List<string>(GetAgentNamesWithStatus(
                new AgentInfo(
                    this.AgentNameProvider.GetAgentName(PowerControlsAgent.PcsqlUmbrella),
                    PowerControlsAgent.PcsqlUmbrella),
                    this.GetPcSqlAgents()));

            Logger.MethodEnd("NoLicenseReader::GetPcSqlAgentNamesAndStatus", results);
            return results.AsReadOnly();
        }

        /// <summary>
        /// Returns a list data consisting of a the PCSP agent names and YES or NO for enabled disabled status
        /// </summary>
        /// <returns>List of agent names with status.</returns>
        public ReadOnlyCollection<string> GetPcspAgentNamesAndStatus()
        {
            Logger.MethodStart("NoLicenseReader::GetPcspAgentNamesAndStatus");
            // Same as the SQL list but for the PcspUmbrella group, with every listed agent
            // inactive.
            var results = GetAgentNamesWithStatus(new AgentInfo(this.AgentNameProvider.GetAgentName(PowerControlsAgent.PcspUmbrella), PowerControlsAgent.PcspUmbrella), GetPcspAgents());
            Logger.MethodEnd("NoLicenseReader::GetPcspAgentNamesAndStatus", results);
            return results.AsReadOnly();
        }

        /// <summary>
        /// Always returns an empty list.
        /// </summary>
        public ReadOnlyCollection<string> GetPcewAgentNamesAndStatus()
        {
            Logger.MethodStart("NoLicenseReader::GetPcewAgentNamesAndStatus");
            // Returns an empty list without consulting any agent provider.
            List<string> results = new List<string>();
            Logger.MethodEnd("NoLicenseReader::GetPcewAgentNamesAndStatus", results);
            return results.AsReadOnly();
        }

        /// <summary>
        /// Gets the name of an OEM agent if one exists.
        /// </summary>
        /// <param name="agentKey">Alpha PowerControlsAgent to lookup</param>
        /// <param name="agentName">The namestring of the given agent.</param>
        /// <returns>True if the agent name was found.</returns>
        public bool GetAgentNameByKey(PowerControlsAgent agentKey, out string agentName)
        {
            // The lookup uses only the name provider; license state plays no part.
            return AgentInfo.GetAgentNameByKey(agentKey, this.AgentNameProvider, out agentName);
        }

        /// <summary>
        /// Checks to see if a given enforcement is present for the current product.
        /// This method always returns true, since the base class returns no license.
        /// </summary>
        /// <param name="enforcements">Enforcement flag to test</param>
        /// <returns>true if the purchase enforce this rule</returns>
        public bool Enforced(Enforcements enforcements)
        {
            // Every enforcement counts as applied whatever flag is asked about, even though
            // NoLicenseDataProvider.Enforcement reports no flags.
            return true;
        }

        /// <summary>
        /// string version of the salt used to create client agent guids
        /// </summary>
        /// <returns>Always an empty string.</returns>
        public string GetSaltForGuidHash()
        {
            // The salt is always the empty string.
            return string.Empty;
        }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// Clean up resources, supresses garbage collection.
        /// </summary>
        public void Dispose()
        {
            // Only sets the disposed flag; the reader holds nothing else to release.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
        #region ILicenseReader Members


        /// <summary>
        /// Always returns null
        /// </summary>
        /// <param name="licensedSqlInstances">Always null.</param>
        /// <returns>Always false.</returns>
        public bool GetLicensedSqlInstanceCount(out int? licensedSqlInstances)
        {
            // No instance count exists, so the count is null and the method returns false.
            licensedSqlInstances = null;
            return false;
        }
        #endregion
    }
}
