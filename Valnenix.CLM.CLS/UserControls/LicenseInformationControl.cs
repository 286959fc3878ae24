/*
 * Shows license details in a read-only rich text box whose context menu offers Select All and
 * Copy. The menu handlers act directly on the box's selection, so Copy only puts text on the
 * clipboard once a selection exists.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using LannoNex.General;

namespace Valnenix.CLM.CLS.UserControls
{
    /// <summary>
    /// Control displaying the license information
    /// </summary>
    public partial class LicenseInformationControl : UserControl
    {
        /// <summary>
        /// constructor
        /// </summary>
        public LicenseInformationControl()
        {
            // The designer setup runs inside this using scope, so the setup object is disposed
            // right after InitializeComponent returns.
            using (new ValnenixDefaultSetup(this))
            {
                InitializeComponent();
            }
        }

        /// <summary>
        /// copies the selected license details to the clipboard
        /// </summary>
        private void copyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // An empty selection is skipped, which leaves the clipboard unchanged.
            if (!string.IsNullOrEmpty(this.rtbLicenseDetails.SelectedText))
            {
                this.rtbLicenseDetails.Copy();
            }
        }

        /// <summary>
        /// selects all the license details
        /// </summary>
        private void selectAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.rtbLicenseDetails.SelectAll();
        }

        /// <summary>
        /// enables the copy item only when text is selected
        /// </summary>
        private void contextMenuStrip1_Opening(object sender, CancelEventArgs e)
        {
            // A null or empty selection disables Copy.
            this.copyToolStripMenuItem.Enabled = !string.IsNullOrEmpty(this.rtbLicenseDetails.SelectedText);
        }
    }
}
