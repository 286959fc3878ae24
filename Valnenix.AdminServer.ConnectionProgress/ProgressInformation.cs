/*
 * Holds one row's label and progress bar so the form can set its caption and fill, either as a
 * percentage or as a position among tasks.
 */
using System.Windows.Forms;
		
namespace Valnenix.AdminServer.ConnectionProgress
{
	internal class ProgressInformation
	{
		private Label myLabel;
		private ProgressBar myProgressBar;

		public ProgressInformation(Label label, ProgressBar progressBar)
		{
			myLabel = label;
			myProgressBar = progressBar;
		}

		public string Message
		{
			set { myLabel.Text = value; }
		}

		public ushort Percentage
		{
			set
			{
				if (myProgressBar != null)
				{
					// Value is cleared before Maximum is restored to 100, so any earlier smaller
					// maximum from SetProgress cannot block values 0 to 100.
					myProgressBar.Value = 0;
					myProgressBar.Maximum = 100;
					myProgressBar.Value = value;
				}
			}
		}

		public void SetProgress(ushort taskCount, ushort currentTaskIndex)
		{
			if (myProgressBar != null)
			{
				myProgressBar.Maximum = taskCount;
				myProgressBar.Value = currentTaskIndex;
			}
		}
	}
}
