/*
 * Declares a disposable reader of licence data. Most members return a bool and hand back their
 * values through out parameters. Many limits come with an enforced flag. Name and identifier
 * lookups take an index, alongside count getters for Exchange servers and SharePoint databases.
 * The reader also exposes a data provider and an OEM agent checker.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Valnenix.CLM.SharedTypes.PowerControlsAgents;
using Valnenix.CLM.SharedTypes.Rules;

namespace Valnenix.CLM.CLS.Interfaces
{
    /// <summary>
    /// Extends IDisposable, so a reader should be disposed, for example in a using block, once no
    /// longer needed.
    /// </summary>
    public interface ILicenseReader: IDisposable
    {
        ILicenseDataProvider LicenseDataProvider { get; }
        IOemValidAgentChecker OemValidAgentChecker { get; }
        bool GetProductName(out string name);
        bool GetSln(out string sln);
        bool GetStartDate(out DateTime startDateUtc);
        /// <summary>
        /// The length comes with separate unlimited and default flags, so those cases are reported
        /// apart from the number itself.
        /// </summary>
        bool GetSubscriptionLength(
            out uint subscriptionLength,
            out bool subscriptionIsUnlimited,
            out bool subscriptionIsDefault);
        bool GetExchangeMailboxLimit(
            out int mailboxLimit,
            out bool enforced);
        bool GetSharePointTerabyteLimit(
            out decimal terabyteLimit,
            out bool enforced);
        bool GetSeatLimit(out int seatLimit, out bool enforced);
        bool GetExchangeServerCount(out int count, out bool enforced);
        bool GetExchangeServerName(int index, out string name);
        bool GetSharePointDatabaseCount(out int count, out bool enforced);
        bool GetSharePointDatabaseName(int index, out string name);
        bool GetSharePointDatabaseGuid(int index, out string identifier);
        bool GetHaspKeyId(out string id);
        bool GetListOfAgents(out ReadOnlyCollection<string> listOfAgents);
        bool CheckAgentKey(PowerControlsAgent agentId);
        bool IsClsEnabled(out bool clsEnabled);
        bool ClsVersionIsLicensed(string clsVersion);
        bool GetExchangeServerQuotaSlots(out int slots);
        bool GetSharePointDbaseQuotaSlots(out int slots);
        bool GetLicenseId(out string licenseId, out bool enforced);
        /// <summary>
        /// AgentChecker is optional and defaults to null. It takes an agent and a bool and returns
        /// a bool.
        /// </summary>
        ReadOnlyCollection<string> GetPcexAgentNamesAndStatus(
            Func<PowerControlsAgent, bool, bool> AgentChecker = null);
        ReadOnlyCollection<string> GetPcspAgentNamesAndStatus();
        ReadOnlyCollection<string> GetPcewAgentNamesAndStatus();
        ReadOnlyCollection<string> GetPcSqlAgentNamesAndStatus();
        bool GetAgentNameByKey(
            PowerControlsAgent agentKey,
            out string agentName);
        /// <summary>
        /// The out count is a nullable int, so it can hold null as well as a number.
        /// </summary>
        bool GetLicensedSqlInstanceCount(out int? licensedSqlInstances);
        bool Enforced(Enforcements enforcements);
        List<AgentInfo> GetPcexAgents();
        string GetSaltForGuidHash();
    }
}
