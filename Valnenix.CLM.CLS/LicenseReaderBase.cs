/*
 * Common base for license readers. It keeps the agent name provider and OEM checker, builds each
 * group's agent list once and caches it, and turns a list of agents into display strings made of a
 * status prefix and the agent name. Subclasses supply CheckAgentKey, and GetAgentNamesWithStatus
 * uses it unless the caller passes its own checker.
 */
namespace Valnenix.CLM.CLS
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    using Valnenix.CLM.CLS.Exceptions;
    using Valnenix.CLM.CLS.Interfaces;
    using Valnenix.CLM.SharedTypes.PowerControlsAgents;
    using LannoNex.Diagnostics;

    /// <summary>
    /// This is the base class for readers.
    /// </summary>
    public abstract class LicenseReaderBase
    {
        /// <summary>
        /// Stores a list of name/id pairs that contain information about the agents
        /// </summary>
        protected IAgentNameProvider AgentNameProvider;

        /// <summary>
        /// List of sharepoint agents.
        /// </summary>
        protected List<AgentInfo> PcSharepointAgents;

        /// <summary>
        /// List of exchange agents.
        /// </summary>
        protected List<AgentInfo> PcExchangeAgents;

        /// <summary>
        /// List of Sql agents.
        /// </summary>
        protected List<AgentInfo> PcSqlAgents;

        /// <summary>
        /// A method for checking the presence of a valid agent key.
        /// </summary>
        /// <param name="agentId">The ID of the agent we are checking for.</param>
        /// <returns>true if there is a valid agent key, otherwise false.</returns>
        public abstract bool CheckAgentKey(PowerControlsAgent agentId);

        /// <summary>
        /// This object protects the lazy initialisation of the Agents
        /// </summary>
        protected object AgentLock = new object();

        /// <summary>
        /// Create a new reader object using the specified parameters.
        /// </summary>
        /// <param name="agentNameProvider">This object will provide agent names based on the compiled code variant.</param>
        /// <param name="oemValidAgentChecker">This object determines if a a agent is valid based on the app variant.</param>
        protected LicenseReaderBase(IAgentNameProvider agentNameProvider, IOemValidAgentChecker oemValidAgentChecker)
        {
            // Both values are stored as given, and GetAgentNamesWithStatus uses both for every
            // agent.
            this.AgentNameProvider = agentNameProvider;
            this.OemAgentChecker = oemValidAgentChecker;
        }

        /// <summary>
        ///  Offer the option to specify a function to test enabled.
        /// </summary>
        /// <param name="umbrellaAgent">This is the umbrella agent that a group of controls will check for. Example: PCES</param>
        /// <param name="agents">List of agent names to convert. Example: PCES-Custodian, PCEX-Monitor etc</param>
        /// <param name="AgentKeyChecker">A function that returns a bool and takes a PowerControlsAgent and a forceClearingCache setting</param>
        /// <param name="forceClearingCache">Force clearing the agent cache.</param>
        /// <returns>List of names followed by state.</returns>
        protected List<string> GetAgentNamesWithStatus(AgentInfo umbrellaAgent, List<AgentInfo> agents, Func<PowerControlsAgent, bool, bool> AgentKeyChecker = null, bool forceClearingCache = false)
        {
            // Sorts a copy of the agents, puts the umbrella agent first, asks the checker about
            // each one, and keeps only the agents the OEM checker accepts. Each kept agent is
            // listed with the enabled prefix if its check passed and the inactive prefix if it did
            // not.
            Logger.MethodStart(@"LicenseReaderBase::GetAgentNamesWithStatus", umbrellaAgent, agents);
            var results = new List<string>();
            // The copy keeps the caller's list, often one of the cached lists, from being
            // reordered by the sort.
            var battingOrder = new List<AgentInfo>(agents);

            // Uses AgentInfo's default comparison.
            battingOrder.Sort();

            // Don't want to modify the list that was passed in so we make a copy

            if (null != umbrellaAgent)
            {
                // The umbrella is inserted after sorting so it always stays first: agents [B, A]
                // with umbrella U come out in the order U, A, B.
                battingOrder.Insert(0, umbrellaAgent);
            }

            foreach (var agent in battingOrder)
            {
                var state = false;
                // Every agent is checked for the current variant, including ones that will then be
                // dropped.
                var agentValidInCurrentVariant = this.OemAgentChecker.IsAValidAgentID(agent.AgentID);
                try
                {
                    // A supplied delegate takes priority, and only the delegate receives
                    // forceClearingCache.
                    state = AgentKeyChecker != null ? AgentKeyChecker(
                        agent.AgentID,
                        forceClearingCache) : this.CheckAgentKey(agent.AgentID);
                }
                catch (LicensingException e)
                {
                    // A LicensingException is logged and the agent is listed as inactive; other
                    // exception types propagate.
                    Logger.Write(e.Message, TraceLevel.Error);
                }

                // Agents that are not valid in the variant are left out completely rather than
                // listed as inactive.
                if (agentValidInCurrentVariant)
                {
                    if (state)
                    {
                        results.Add(this.AgentNameProvider.AgentEnabledPrefix + agent.AgentName);
                    }
                    else
                    {
                        results.Add(this.AgentNameProvider.AgentInactivePrefix + agent.AgentName);
                    }
                }
            }

            Logger.MethodEnd(@"LicenseReaderBase::GetAgentNamesWithStatus", results);
            return results;
        }

        /// <summary>
        /// Returns a list of the Exchange agents.
        /// </summary>
        /// <returns>A list of the exchange agents.</returns>
        public List<AgentInfo> GetPcexAgents()
        {
            Logger.MethodStart(@"LicenseReaderBase::GetPcexAgents");
            // The list is built on the first call and cached, so later calls return the same list
            // instance.
            if (null == PcExchangeAgents)
            {
                PcExchangeAgents = AgentInfo.GetPcexAgents(this.AgentNameProvider);
            }

            Logger.MethodEnd(@"LicenseReaderBase::GetPcexAgents", PcExchangeAgents);
            return PcExchangeAgents;
        }

        /// <summary>
        /// Gets a list of the sharepoint agents.
        /// </summary>
        /// <returns>list of sharepoint agents.</returns>
        protected List<AgentInfo> GetPcspAgents()
        {
            Logger.MethodStart(@"LicenseReaderBase::GetPcspAgents");
            if (null == PcSharepointAgents)
            {
                // The lock serialises building the list; once set, the cached list is returned
                // without locking.
                lock (AgentLock)
                {
                    PcSharepointAgents = AgentInfo.GetPcspAgents(this.AgentNameProvider);
                }
            }

            Logger.MethodEnd(@"LicenseReaderBase::GetPcspAgents", PcSharepointAgents);
            return PcSharepointAgents;
        }

        /// <summary>
        /// Gets a list of the Sql Agents.
        /// </summary>
        /// <returns>Lit of Sql agents.</returns>
        protected List<AgentInfo> GetPcSqlAgents()
        {
            Logger.MethodStart(@"LicenseReaderBase::GetPcSqlAgents");
            if (null == this.PcSqlAgents)
            {
                lock (AgentLock)
                {
                    // Same pattern as the list above, built from GetPcSqlAgents.
                    this.PcSqlAgents = AgentInfo.GetPcSqlAgents(this.AgentNameProvider);
                }
            }

            Logger.MethodEnd(@"LicenseReaderBase::GetPcSqlAgents", this.PcSqlAgents);
            return this.PcSqlAgents;
        }
        /// <summary>
        /// OEM Provider for valid agents. Used to determine if an agent is valid at license parse time.
        /// </summary>
        protected IOemValidAgentChecker OemAgentChecker
        {
            // Set only by the constructor.
            get; // For us to fetch
            private set; // For us to set
        }
    }
}
