/*
 * Defines one row of the progress dialog: a caption label with a progress bar placed under it.
 * When the label resizes, the bar and the control's own height are recalculated. The form reads
 * that height when it stacks rows.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using General = LannoNex.General;

namespace Valnenix.AdminServer.ConnectionProgress
{
	public class ucInformation : UserControl
	{
		public Label lblMessage;
		public ProgressBar progressBar1;

		public ucInformation()
		{
			using (new General.ValnenixDefaultSetup(this))
			{
				InitializeComponent();
			}
		}

		private void lblMessage_Resize(object sender, EventArgs e)
		{
            // Align the label at the top and the progress bar under the label.
			progressBar1.Top = lblMessage.Top + lblMessage.Height + Margin.Vertical;
			this.Height = progressBar1.Top + progressBar1.Height + Margin.Vertical;
		}

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ucInformation));
            this.lblMessage = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // lblMessage
            // 
            resources.ApplyResources(this.lblMessage, "lblMessage");
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Resize += new System.EventHandler(this.lblMessage_Resize);
            // 
            // progressBar1
            // 
            resources.ApplyResources(this.progressBar1, "progressBar1");
            this.progressBar1.Maximum = 2;
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Value = 1;
            // 
            // ucInformation
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.progressBar1);
            this.Name = "ucInformation";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
	}
}
