using System.Windows.Forms;

namespace LannoNex.AdminServer.Common.Cam
{
    /// <summary>
    /// The progress window that ConnectionProgress creates from the assembly named by the caller.
    /// Each line is a caption with an optional bar, indexed from 0 in the order added. The Update
    /// methods return false once the user has confirmed a cancel.
    /// </summary>
    public interface IConnectionProgress
    {
        bool CreateForm();
        void DestroyForm();
        void PrepareToShowForm();
        void PrepareToHideForm();
        void ClearCancel();
        Form UnderlyingForm { get; }

        bool UpdateMessage(int messageIndex, string message);
        bool UpdateProgressBar(int index, ushort percentage);
        bool UpdateProgressBar(int index, ushort taskCount, ushort currentTaskIndex);
        int AddProgressInformation(string caption, bool progressBarWanted);

        void Show(Control parentControl, bool show);
    }
}
