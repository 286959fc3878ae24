namespace LannoNex.CLM.Core
{
    using System.Windows.Forms;

    using LannoNex.General;

    /// <summary>
    /// A dummy OEM UI, it does nothing
    /// </summary>
    public class OEMDummyUI : IOEMLicensingUI
    {
        #region Fields

        /// <summary>
        /// Tracks whether the OEM UI has been used to create controls
        /// </summary>
        private bool isCreated;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the OEMDummyUI class.
        /// </summary>
        public OEMDummyUI()
        {
            // Starts in the not-created state so the first CreateControls succeeds.
            this.isCreated = false;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Create any OEM license checker UI controls
        /// </summary>
        /// <param name="acceleratorOrganiser">The accelerator organiser from the parent UI - if OEM controls would like to implement 
        /// accelerator keys then an accelerator organiser can be registered to manage available accelerator keys</param>
        /// <returns>Returns any OEM UI Control</returns>
        public UserControl CreateControls(AcceleratorOrganiser acceleratorOrganiser)
        {
            // CreateControls may only be called once between DestroyControls calls; a second call
            // without DestroyControls throws here, which keeps the same create/destroy pairing a
            // real OEM UI would need.
            if (this.isCreated)
            {
                throw new System.InvalidOperationException("The previous OEM UI controls were not destroyed.");
            }

            this.isCreated = true;
            // Null means there is no OEM control to show, so callers must handle a null return
            // rather than add it to a form.
            return null;
        }

        /// <summary>
        /// Destroy any OEM license checker UI controls.
        /// </summary>
        public void DestroyControls()
        {
            // Clearing the flag is all that is needed to allow the next CreateControls; calling
            // this when nothing was created is harmless.
            this.isCreated = false;
        }

        /// <summary>
        /// This method is called when the UI is due to close. It gives the OEM UI a chance to put up a dialog box to prevent
        ///  the close action
        /// </summary>
        /// <returns>Returns true if the UI should close, otherwise false.</returns>
        public bool IsOkayToClose()
        {
            // Never blocks closing, since this UI shows nothing that could need confirming.
            return true;
        }

        /// <summary>
        /// This method is called after CreateControls to allow any controls to update their status - 
        /// for example perhaps to show that the checker is in progress
        /// </summary>
        public void PersistStatus()
        {
            // Nothing to do
        }
        #endregion
    }
}
