/*
 * A fixed-size modal question box: the label asks, and because each button carries a DialogResult,
 * a click closes the form under ShowDialog and gives the caller Yes or No, while Enter and Esc
 * both give No.
 */
namespace LannoNex.Controls
{
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Asks the user to confirm cancelling an operation: Yes confirms, No (or Esc) goes on.
    /// </summary>
    public class CancelDialog : Form
    {
        private Label messageLabel;
        private Button yesButton;
        private Button noButton;

        public CancelDialog()
        {
            this.messageLabel = new Label();
            this.yesButton = new Button();
            this.noButton = new Button();
            // Layout stays suspended while the three children are placed, and is resumed at the
            // end without forcing an immediate layout pass.
            this.SuspendLayout();

            this.messageLabel.Location = new Point(12, 15);
            this.messageLabel.Name = "messageLabel";
            this.messageLabel.Size = new Size(296, 35);
            this.messageLabel.Text = "Are you sure you want to cancel the operation?";

            this.yesButton.DialogResult = DialogResult.Yes;
            this.yesButton.Location = new Point(152, 60);
            this.yesButton.Name = "yesButton";
            this.yesButton.Size = new Size(75, 23);
            this.yesButton.Text = "&Yes";

            this.noButton.DialogResult = DialogResult.No;
            this.noButton.Location = new Point(233, 60);
            this.noButton.Name = "noButton";
            this.noButton.Size = new Size(75, 23);
            this.noButton.Text = "&No";

            // Both the accept key (Enter) and the cancel key (Esc) pick No, so confirming needs a
            // click on Yes or its Alt+Y mnemonic.
            this.AcceptButton = this.noButton;
            this.CancelButton = this.noButton;
            this.ClientSize = new Size(320, 95);
            this.Controls.Add(this.messageLabel);
            this.Controls.Add(this.yesButton);
            this.Controls.Add(this.noButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CancelDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            // CenterParent centres the box over its owner when it is shown modally with one.
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Cancel";
            this.ResumeLayout(false);
        }
    }
}
