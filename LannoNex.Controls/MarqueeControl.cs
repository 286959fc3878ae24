namespace LannoNex.Controls
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// A status text above a marquee bar, for progress whose amount of work is not known. Laid out
    /// like ProgressControl, so the progress dialog can stack both kinds.
    /// </summary>
    public class MarqueeControl : UserControl, IProgressControl
    {
        private Label lblStatus;
        private ProgressBar marqueeBar;
        private int lineHeight;

        public MarqueeControl()
        {
            this.lblStatus = new Label();
            this.marqueeBar = new ProgressBar();
            this.SuspendLayout();
            this.Size = new Size(445, 45);

            this.lblStatus.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.lblStatus.Location = new Point(0, 0);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new Size(440, 20);

            this.marqueeBar.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.marqueeBar.Location = new Point(0, 25);
            this.marqueeBar.MarqueeAnimationSpeed = 50;
            this.marqueeBar.Name = "marqueeBar";
            this.marqueeBar.Size = new Size(440, 15);
            this.marqueeBar.Style = ProgressBarStyle.Marquee;

            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.marqueeBar);
            this.Name = "MarqueeControl";
            this.ResumeLayout(false);

            this.lineHeight = this.lblStatus.Height;
        }

        /// <summary>
        /// Gives the status text room for cnt lines (1 to 3) and moves the bar below it.
        /// </summary>
        public void SetStatusLineCount(int cnt)
        {
            if (cnt < 1 || cnt > 3)
            {
                throw new ArgumentException("cnt must be between 1 and 3");
            }

            this.lblStatus.Height = this.lineHeight * cnt;
            this.marqueeBar.Top = this.lblStatus.Bottom + 5;
            this.Height = this.marqueeBar.Bottom + 5;
        }

        public string Status
        {
            set { this.lblStatus.Text = value; }
        }

        /// <summary>
        /// A marquee shows no amount, so the value is not shown.
        /// </summary>
        public int PercentageComplete
        {
            set { }
        }

        public Control Control
        {
            get { return this; }
        }
    }
}
