using LannoNex.CLM.Core;

namespace Valnenix.CLM.OCA
{
    /// <summary>
    /// Base of the OEM license checkers: the answers they share, which a checker may hide with its own.
    /// </summary>
    public abstract class LicenseCheckerBase
    {
        /// <summary>
        /// An OEM edition has no free trial mode.
        /// </summary>
        public bool HasFreeTrialMode
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// The checkers here hold no check on the computer, so none is passed: an OEM checker binds
        /// its license to a machine in its path check.
        /// </summary>
        public bool IsAValidOemComputer(IOEMCheckInformation oemInformation, string machineNameOrAddress, out string errorMessage)
        {
            errorMessage = "The computer cannot be checked for an OEM license.";
            return false;
        }
    }
}
