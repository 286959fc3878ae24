namespace LannoNex.Controls
{
    using System.Windows.Forms;

    /// <summary>
    /// One bar in the progress dialog: ProgressControl or MarqueeControl.
    /// </summary>
    public interface IProgressControl
    {
        string Name { get; set; }
        int Left { get; set; }
        int Top { get; set; }
        string Status { set; }
        int PercentageComplete { set; }

        /// <summary>
        /// The control itself, to add it to a container.
        /// </summary>
        Control Control { get; }

        void SetStatusLineCount(int cnt);
    }
}
