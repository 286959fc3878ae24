/*
 * Answers the A51 OEM licensing queries with fixed results and keeps no state, so its members can
 * be called in any order: the path and run checks always pass with an empty message, no real UI is
 * offered, and only a fixed set of agents is accepted.
 */
using Valnenix.BrandConfig;
using Valnenix.CLM.CLS.Interfaces;
using Valnenix.CLM.SharedTypes.PowerControlsAgents;
using LannoNex.CLM.Core;

namespace Valnenix.CLM.OCA.A51
{
    /// <summary>
    /// This implements the license checker for the A51 OEM.
    /// Specifically, it checks the source type used is valid for A51 use. 
    /// This is normally DPX.
    /// </summary>
    public class A51LicenseChecker : LicenseCheckerBase, IOEMLicenseChecker, IOemValidAgentChecker
    {
        public string CompatV
        {
            get
            {
                // The text comes from the brand resource texts, so it changes with the active
                // brand build.
                return BrandResourceWrapper.BrandSpecific.Texts.IDS_BRAND_COMPAT_STRINGV;
            }
        }

        public IOEMLicensingUI GetUserInterface(IOEMCheckInformation oemInformation)
        {
            // A new dummy UI object is returned on each call, whatever information is passed in.
            return new OEMDummyUI();
        }

        public bool IsAValidAgentID(PowerControlsAgent agentID)
        {
            // Exactly five agents return true: NAS admin, NAS console, unit tests, QA license and
            // notification center. Any other value, including one not named in the enum, returns
            // false.
            switch (agentID)
            {

                case PowerControlsAgent.NasAdminAgent:
                case PowerControlsAgent.NasConsoleAgent:
                case PowerControlsAgent.UnitTests:
                case PowerControlsAgent.QALicenseAgent:
                case PowerControlsAgent.NotificationCenterAgent:
                    return true;
                default:
                    return false;
            }
        }

        public bool IsAValidOEMPath(IOEMCheckInformation oemInformation, string sourceId, bool promptForCredentials, out string errorMessage)
        {
            // No path check is made, so every source ID passes whether or not credentials would be
            // prompted for.
            errorMessage = "";
            return true;
        }

        public bool IsOkayToRun(IOEMCheckInformation oemInformation, out string errorMessage)
        {
            errorMessage = string.Empty;
            return true;
        }
    }
}
