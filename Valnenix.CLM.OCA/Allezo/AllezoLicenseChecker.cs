using Valnenix.BrandConfig;
using Valnenix.CLM.CLS.Interfaces;
using Valnenix.CLM.SharedTypes.PowerControlsAgents;
using LannoNex.CLM.Core;

namespace Valnenix.CLM.OCA.Allezo
{
    /// <summary>
    /// This implements the license checker for the Allezo OEM.
    /// Specifically, it checks the source type used is valid for Allezo use. 
    /// Typically, this will be a DPX license whereby the license file 
    /// contains an extra field setting the target machine. As this license is also used
    /// for other products such as RENRILIO, the Allezo checker will check that the license
    /// file contains the necessary fields and that the DPX is running on the right machine.
    /// </summary>
    public class AllezoLicenseChecker : LicenseCheckerBase, IOEMLicenseChecker, IOemValidAgentChecker
    {
        /// <summary>
        /// Works as a deny list: every agent not listed here, including any added to the enum
        /// later, is allowed.
        /// </summary>
        public bool IsAValidAgentID(PowerControlsAgent agentID)
        {
            switch (agentID)
            {
            case PowerControlsAgent.A51AdminAgent:
            case PowerControlsAgent.A51ConsoleAgent:
            case PowerControlsAgent.MCSAdminAgent:
            case PowerControlsAgent.MCSConsoleAgent:
            case PowerControlsAgent.MonitorBrowserAgent:
            case PowerControlsAgent.NotificationCenterAgent:
            case PowerControlsAgent.QALicenseAgent:
            case PowerControlsAgent.UNIQAAdminAgent:
            case PowerControlsAgent.UNIQAConsoleAgent:
            case PowerControlsAgent.UNIQALicenseAgent:
            case PowerControlsAgent.UnitTests:
                    return false;
            default:
                    return true;
            }
        }

        public bool IsAValidOEMPath(IOEMCheckInformation oemInformation, string sourceId, bool promptForCredentials, out string errorMessage)
        {
            // sourceId is not used; the only path check is the license key validation.
            return AllezoChecker.Check(oemInformation, out errorMessage);
        }

        /// <summary>
        /// No extra run-time check for this edition; it always allows running.
        /// </summary>
        public bool IsOkayToRun(IOEMCheckInformation oemInformation, out string errorMessage)
        {
            errorMessage = string.Empty;
            return true;
        }

        public IOEMLicensingUI GetUserInterface(IOEMCheckInformation oemInformation)
        {
            return new OEMDummyUI();
        }

        public string CompatV
        {
            get
            {
                return BrandResourceWrapper.BrandSpecific.Texts.IDS_BRAND_COMPAT_STRINGV;
            }
        }
    }
}
