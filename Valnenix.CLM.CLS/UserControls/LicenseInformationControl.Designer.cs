namespace Valnenix.CLM.CLS.UserControls
{
    partial class LicenseInformationControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public System.Windows.Forms.Label lblClsActiveMessage;
        public System.Windows.Forms.Label lblEdition;
        public System.Windows.Forms.Label lblLicenseDetails;
        public System.Windows.Forms.Label lblAppNameVersion;
        public System.Windows.Forms.RichTextBox rtbLicenseDetails;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem selectAllToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem copyToolStripMenuItem;
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LicenseInformationControl));
            this.lblClsActiveMessage = new System.Windows.Forms.Label();
            this.lblEdition = new System.Windows.Forms.Label();
            this.lblLicenseDetails = new System.Windows.Forms.Label();
            this.lblAppNameVersion = new System.Windows.Forms.Label();
            this.rtbLicenseDetails = new System.Windows.Forms.RichTextBox();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.selectAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.copyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblClsActiveMessage
            // 
            resources.ApplyResources(this.lblClsActiveMessage, "lblClsActiveMessage");
            this.lblClsActiveMessage.Name = "lblClsActiveMessage";
            // 
            // lblEdition
            // 
            resources.ApplyResources(this.lblEdition, "lblEdition");
            this.lblEdition.Name = "lblEdition";
            // 
            // lblLicenseDetails
            // 
            resources.ApplyResources(this.lblLicenseDetails, "lblLicenseDetails");
            this.lblLicenseDetails.Name = "lblLicenseDetails";
            // 
            // lblAppNameVersion
            // 
            resources.ApplyResources(this.lblAppNameVersion, "lblAppNameVersion");
            this.lblAppNameVersion.Name = "lblAppNameVersion";
            // 
            // rtbLicenseDetails
            // 
            resources.ApplyResources(this.rtbLicenseDetails, "rtbLicenseDetails");
            this.rtbLicenseDetails.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.rtbLicenseDetails.ContextMenuStrip = this.contextMenuStrip1;
            this.rtbLicenseDetails.DetectUrls = false;
            this.rtbLicenseDetails.Name = "rtbLicenseDetails";
            this.rtbLicenseDetails.ReadOnly = true;
            this.rtbLicenseDetails.TabStop = false;
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.selectAllToolStripMenuItem,
            this.toolStripSeparator1,
            this.copyToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            resources.ApplyResources(this.contextMenuStrip1, "contextMenuStrip1");
            // 
            // selectAllToolStripMenuItem
            // 
            this.selectAllToolStripMenuItem.Name = "selectAllToolStripMenuItem";
            resources.ApplyResources(this.selectAllToolStripMenuItem, "selectAllToolStripMenuItem");
            this.selectAllToolStripMenuItem.Click += new System.EventHandler(this.selectAllToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            // 
            // copyToolStripMenuItem
            // 
            this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
            resources.ApplyResources(this.copyToolStripMenuItem, "copyToolStripMenuItem");
            this.copyToolStripMenuItem.Click += new System.EventHandler(this.copyToolStripMenuItem_Click);
            // 
            // LicenseInformationControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.rtbLicenseDetails);
            this.Controls.Add(this.lblClsActiveMessage);
            this.Controls.Add(this.lblEdition);
            this.Controls.Add(this.lblLicenseDetails);
            this.Controls.Add(this.lblAppNameVersion);
            this.Name = "LicenseInformationControl";
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

    }
}
