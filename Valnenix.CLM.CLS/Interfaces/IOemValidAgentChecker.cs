/*
 * Checks whether a given agent ID is valid and reports whether free trial mode exists.
 */
using Valnenix.CLM.SharedTypes.PowerControlsAgents;

namespace Valnenix.CLM.CLS.Interfaces
{
    public interface IOemValidAgentChecker
    {
        bool IsAValidAgentID(PowerControlsAgent agentID);
        bool HasFreeTrialMode { get; }
    }
}
