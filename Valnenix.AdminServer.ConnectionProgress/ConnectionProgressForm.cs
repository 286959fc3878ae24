/*
 * Shows a dialog that stacks one row per task, each a caption label with a progress bar, and lets
 * the caller update rows by index while the user can ask to cancel. Callers add rows with
 * AddProgressInformation and keep the returned index. During long work they call UpdateMessage or
 * UpdateProgressBar, which pump the message loop and return false once cancelling is confirmed.
 * That state lasts until ClearCancel is called. While shown through Show, the parent control is
 * disabled, and hiding enables it again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using LannoNex.AdminServer.Common.Cam;
using Valnenix.AdminServer.Tokeniser;
using Expander = LannoNex.AdminServer.Common.Tokeniser.Expander;
using General = LannoNex.General;

namespace Valnenix.AdminServer.ConnectionProgress
{
	public class ConnectionProgressForm : Form, IConnectionProgress
	{
		#region Constructor
		public ConnectionProgressForm()
		{
			using (General.ValnenixDefaultSetup setup = new General.ValnenixDefaultSetup(this))
			{
				InitializeComponent();

                // And make all the buttons the default size.
                setup.SetButtons(btnCancel, btnCancel);

				myInformations = new List<ProgressInformation>();
			}
		}
		#endregion

		#region Private Data
		/// <summary>
		/// Set only when the user confirms the prompt, then left set until ClearCancel, so every
		/// update call returns false in between.
		/// </summary>
		private bool myCancelling;
		private Control myFormParent;
		private List<ProgressInformation> myInformations;
		#endregion

		#region Event Handling
		private void btnCancel_Click(object sender, EventArgs e)
		{
			// While a cancel is already pending, another click does not prompt again.
			if (!myCancelling)
			{
				myCancelling = MessageBox.Show(Expander.ExpandTokenisedString(TokenisedStrings.MSG_STOP_ARE_YOU_SURE),
                                               Expander.ExpandTokenisedString(TokenisedStrings.CAP_CONFIRM_CANCELLATION),
                                               MessageBoxButtons.YesNo) == DialogResult.Yes;
			}
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// An out-of-range index gives null, so the update methods skip rows that were never added
		/// instead of throwing.
		/// </summary>
		private ProgressInformation Information(int index)
		{
			if (index >= 0 && index < myInformations.Count)
				return myInformations[index];
			else
				return null;		
		}
		#endregion

		#region Private Properties
		
		private bool OkayToContinue
		{
			get { return !myCancelling; }
		}
		
		#endregion

		#region IConnectionProgressForm Members

		public bool CreateForm()
		{
			return true;
		}

		/// <summary>
		/// Only hides the window; the form and its rows are not disposed.
		/// </summary>
		public void DestroyForm()
		{
			Hide();
		}

		public void PrepareToShowForm()
		{
			// Don't need to do anything here.
		}

		public void PrepareToHideForm()
		{
			// Don't need to do anything here.
		}

		public void ClearCancel()
		{
			myCancelling = false;
		}

		public Form UnderlyingForm
		{
			get { return this; }
		}

		public bool UpdateMessage(int messageIndex, string message)
		{
			ProgressInformation	information = Information(messageIndex);
			
			if (information != null)
				information.Message = message;

			// Processing pending messages here repaints the label and runs the Cancel click
			// handler, which may set the flag read on the next line.
			Application.DoEvents();
			return OkayToContinue;
		}

		public bool UpdateProgressBar(int index, ushort percentage)
		{
			// A value above 100 is ignored entirely, without pumping messages; for example, 150
			// leaves the bar unchanged and returns only the flag.
			if (percentage < 101)
			{
				ProgressInformation information = Information(index);

				if (information != null)
					information.Percentage = percentage;

				Application.DoEvents();
			}

			return OkayToContinue;
		}

		/// <summary>
		/// The bar is scaled to the task count, so 5 tasks at index 2 shows 2 of 5 filled.
		/// </summary>
		public bool UpdateProgressBar(int index, ushort taskCount, ushort currentTaskIndex)
		{
			ProgressInformation	information = Information(index);
			
			if (information != null)
				information.SetProgress(taskCount, currentTaskIndex);

			Application.DoEvents();
			return OkayToContinue;
		}

		public int AddProgressInformation(string caption, bool progressBarWanted)
		{
			// Add the label and progress bar.
			ucInformation uc = new ucInformation();
			uc.Parent = pnlProgress;
			uc.lblMessage.Text = caption;
			// Rows stack by count times row height, so the third row, added at count 2, sits at 2
			// × Height, and the panel grows to end under it.
			uc.Top = myInformations.Count * uc.Height;
			uc.Width = pnlProgress.Width;
			pnlProgress.Height = uc.Top + uc.Height;

			// The Cancel button is kept 8 pixels below the panel, and the client area ends 8
			// pixels below the button.
			btnCancel.Top = pnlProgress.Top + pnlProgress.Height + 8;
			ClientSize = new System.Drawing.Size(ClientSize.Width, btnCancel.Top + btnCancel.Height + 8);
			
			myInformations.Add(new ProgressInformation(uc.lblMessage, uc.progressBar1));
			return myInformations.Count - 1;
		}
		#endregion

		#region IConnectionProgress Members


		/// <summary>
		/// The parent is replaced on every call, so hiding re-enables whichever control is passed
		/// in that call.
		/// </summary>
		public void Show(Control parentControl, bool show)
		{
			myFormParent = parentControl;
				
			if (show)
			{
				// Returning early avoids calling Show again on a form that is already visible.
				if (Visible) return;

				if (myFormParent != null)
					myFormParent.Enabled = false;

				base.Show(myFormParent);
			}
			else
			{
				if (!Visible) return;

				if (myFormParent != null)
				{
					myFormParent.Enabled = true;
					myFormParent.Select();
				}

				Hide();
			}
		}

		#endregion

		#region Dispose
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Windows Form Designer generated code
		private System.ComponentModel.IContainer components = null;

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConnectionProgressForm));
			this.btnCancel = new System.Windows.Forms.Button();
			this.pnlProgress = new System.Windows.Forms.Panel();
			this.SuspendLayout();
			// 
			// btnCancel
			// 
			resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// pnlProgress
			// 
			resources.ApplyResources(this.pnlProgress, "pnlProgress");
			this.pnlProgress.Name = "pnlProgress";
			// 
			// ConnectionProgressForm
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ControlBox = false;
			this.Controls.Add(this.pnlProgress);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ConnectionProgressForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.ResumeLayout(false);

		}
		#endregion

        private Button btnCancel;
		private Panel pnlProgress;
	}
}
