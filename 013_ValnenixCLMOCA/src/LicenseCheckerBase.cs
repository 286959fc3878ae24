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
        /// No check on the computer for the checkers here: an OEM checker binds its license to a
        /// machine in its path check.
        /// </summary>
        public bool IsAValidOemComputer(IOEMCheckInformation oemInformation, string machineNameOrAddress, out string errorMessage)
        {
            errorMessage = string.Empty;
            return true;
        }
    }
}
