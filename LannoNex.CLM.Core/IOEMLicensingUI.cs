namespace LannoNex.CLM.Core
{
    using System.Windows.Forms;

    using LannoNex.General;

    /// <summary>
    /// The interface for OEM user interfaces.
    /// </summary>
    public interface IOEMLicensingUI
    {
        /// <summary>
        /// Create any OEM license checker UI controls
        /// </summary>
        /// <param name="acceleratorOrganiser">The accelerator organiser from the parent UI - if OEM controls would like to implement 
        /// accelerator keys then an accelerator organiser can be registered to manage available accelerator keys</param>
        /// <returns>Returns any OEM UI Control</returns>
        UserControl CreateControls(AcceleratorOrganiser acceleratorOrganiser);

        /// <summary>
        /// Destroy any OEM license checker UI controls.
        /// </summary>
        void DestroyControls();

        /// <summary>
        /// This method is called when the UI is due to close. It gives the OEM UI a chance to put up a dialog box to prevent
        ///  the close action
        /// </summary>
        /// <returns>Returns true if the UI should close, otherwise false.</returns>
        bool IsOkayToClose();

        /// <summary>
        /// This method is called after CreateControls to allow any controls to update their status - 
        /// for example perhaps to show that the checker is in progress
        /// </summary>
        void PersistStatus();
    }
}
