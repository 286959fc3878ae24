namespace LannoNex.CLM.Core
{
    using System.Windows.Forms;

    using LannoNex.General;

    /// <summary>
    /// The interface used to pass license check information, eg the executing directory, to the OEM license checker's.
    /// </summary>
    public interface IOEMCheckInformation
    {
        #region Public Properties
        
        /// <summary>
        /// Gets the directory of the application that is being run
        /// </summary>
        string ExecutableDirectory 
        { 
            // Read-only; checkers can use it to resolve files relative to the running application.
            get; 
        }

        #endregion
        
        /// <summary>
        /// Destroys and resets an existing OEMLicenseChecker
        /// </summary>
        void ResetOEMLicenseChecker();

        /// <summary>
        /// Gets an OEM licensee for the main OEM community.
        /// </summary>
        /// <param name="encryption">The encryption.</param>
        /// <returns>
        /// Returns an OEM licensee for the main OEM community
        /// </returns>
        IOEMLicenseChecker GetOEMLicensee(Valnenix.CLM.CLS.EncryptionDictionary encryption);

        /// <summary>
        /// Gets the Parent window, used for displaying message  boxes
        /// </summary>
        IWin32Window ParentWindow { get; }
        /// <summary>
        /// The license data provider from the licensing module, exposed so OEM checkers can reach
        /// license data through the same check information object.
        /// </summary>
        Valnenix.CLM.CLS.Interfaces.ILicenseDataProvider LicenseDataProvider { get; }
    }
}
