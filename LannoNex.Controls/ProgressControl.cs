/*
 * A progress bar control: a read-only status text box above a bordered panel, with a picture box
 * inside the panel that widens to show the percentage. Setting the status line count scales the
 * text box height, and its SizeChanged handler then moves the bar panel and resizes the whole
 * control to fit. The control exposes itself through IProgressControl so a host can place it and
 * update it.
 */
namespace LannoNex.Controls
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    public partial class ProgressControl : UserControl, IProgressControl
    {
        private const double MAX_WIDTH = 430;
        private int statusLineCount = 1;
        private int progressWidth;

        public ProgressControl()
        {
            this.InitializeComponent();
            // Starts the bar empty; progressWidth still holds its default of zero here.
            this.pgBar.Width = this.progressWidth;
            this.pgBar.BringToFront();
            this.lblStatus.Text = string.Empty;
        }

        public void SetStatusLineCount(int cnt)
        {
            // Zero or negative counts are rejected, which keeps the divisor on the next line at
            // least one.
            if (cnt < 1)
            {
                throw new ArgumentException("cnt must be between 1 and 3");
            }

            // Back to one line's height, so the new count multiplies that and not an earlier growth.
            this.lblStatus.Height /= this.statusLineCount;
            this.statusLineCount = cnt;
            // Example: a height of 20 with count 2 becomes 40; a later call with 3 divides back to
            // 20, then grows to 60.
            this.ResizeStatusLabel();
        }

        private void ResizeStatusLabel()
        {
            // Only grow the label if more than one line is requested
            if (this.statusLineCount == 1)
            {
                return;
            }

            // This height change raises lblStatus_SizeChanged, which moves the bar below the
            // taller label.
            this.lblStatus.Height *= this.statusLineCount;
        }


        #region Public Properties

        public string Status
        {
            set
            {
                this.lblStatus.Text = value;
            }
        }

        public int PercentageComplete
        {
            set
            {
                double pct = 1;
                int percentage = 0;

                if (value < 0)
                {
                    percentage = 0;
                }
                else if (value > 100)
                {
                    percentage = 100;
                }
                else
                {
                    percentage = value;
                }
                // Only a full bar is anchored right, so it keeps tracking the container's width if
                // that changes.
                if (percentage == 100)
                {
                    this.pgBar.Anchor = this.pgBar.Anchor | AnchorStyles.Right;
                }
                else if (percentage < 100)
                {
                    this.pgBar.Anchor = this.pgBar.Anchor & ~AnchorStyles.Right;
                }

                // Example: with the container 400 wide, 50 gives 0.5 × 405 = 202.5, which
                // Convert.ToInt32 rounds to the even 202.
                pct = percentage / 100.0;

                if (Convert.ToInt32((this.pgBarContainer.Width + 5) * pct) != this.pgBar.Width)
                {
                    this.pgBar.Width = Convert.ToInt32((this.pgBarContainer.Width + 5) * pct);
                }
            }
        }

        public Control Control
        {
            get
            {
                return this;
            }
        }

        #endregion

        #region Event Handlers

        private void lblStatus_SizeChanged(object sender, EventArgs e)
        {
            // Keeps a 5-pixel gap under the status text, and another 5 pixels below the bar at the
            // control's bottom edge.
            this.pgBarContainer.Location = new Point(this.pgBarContainer.Location.X, this.lblStatus.Bottom + 5);
            this.Size = new Size(this.Width, this.pgBarContainer.Location.Y + this.pgBarContainer.Size.Height + 5);
        }
        #endregion

        #region IProgressControl Members

        string IProgressControl.Name
        {
            get
            {
                return this.Name;
            }
            set
            {
                this.Name = value;
            }
        }

        int IProgressControl.Left
        {
            get
            {
                return this.Left;
            }
            set
            {
                this.Left = value;
            }
        }

        int IProgressControl.Top
        {
            get
            {
                return this.Top;
            }
            set
            {
                this.Top = value;
            }
        }

        #endregion
    }
}
