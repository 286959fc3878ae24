/*
 * Puts message box display behind an interface and returns the Windows Forms DialogResult.
 */
using System.Windows.Forms;

namespace Valnenix.CLM.CLS.Interfaces
{
    public interface IMessageBoxView
    {
        DialogResult ShowMessageBox(
            string message,
            string caption,
            MessageBoxButtons buttons,
            MessageBoxIcon icon);
    }
}
