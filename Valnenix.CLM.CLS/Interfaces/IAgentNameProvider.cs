/*
 * Declares lookups from agent IDs and ExchangeAgentsNumericRepresentation values to names and
 * numeric codes, plus two prefix strings, an AgentLetters string and an OemDict dictionary.
 */
using Valnenix.CLM.SharedTypes.PowerControlsAgents;

namespace Valnenix.CLM.CLS.Interfaces
{
    public interface IAgentNameProvider
    {
        string AgentEnabledPrefix { get; }
        string AgentInactivePrefix { get; }
        string GetAgentName(PowerControlsAgent agentId);
        string AgentLetters { get; }
        EncryptionDictionary OemDict { get; }
        int GetNumericRepresentationForAgentID(PowerControlsAgent agentId);
        string GetAgentNameForKey( ExchangeAgentsNumericRepresentation agentKey );
    }
}
