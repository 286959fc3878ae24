namespace LannoNex.Controls
{
    partial class ProgressControl
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProgressControl));
            this.pgBar = new System.Windows.Forms.PictureBox();
            this.pgBarContainer = new System.Windows.Forms.Panel();
            this.lblStatus = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.pgBar)).BeginInit();
            this.pgBarContainer.SuspendLayout();
            this.SuspendLayout();
            // 
            // pgBar
            // 
            resources.ApplyResources(this.pgBar, "pgBar");
            this.pgBar.Name = "pgBar";
            this.pgBar.TabStop = false;
            // 
            // pgBarContainer
            // 
            resources.ApplyResources(this.pgBarContainer, "pgBarContainer");
            this.pgBarContainer.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.pgBarContainer.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pgBarContainer.Controls.Add(this.pgBar);
            this.pgBarContainer.Name = "pgBarContainer";
            // 
            // lblStatus
            // 
            this.lblStatus.AcceptsReturn = true;
            resources.ApplyResources(this.lblStatus, "lblStatus");
            this.lblStatus.BackColor = System.Drawing.SystemColors.Control;
            this.lblStatus.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lblStatus.CausesValidation = false;
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.ReadOnly = true;
            this.lblStatus.TabStop = false;
            this.lblStatus.SizeChanged += new System.EventHandler(this.lblStatus_SizeChanged);
            // 
            // ProgressControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.pgBarContainer);
            this.Name = "ProgressControl";
            ((System.ComponentModel.ISupportInitialize)(this.pgBar)).EndInit();
            this.pgBarContainer.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.PictureBox pgBar;
        private System.Windows.Forms.Panel pgBarContainer;
        private System.Windows.Forms.TextBox lblStatus;
    }
}
