/*
 * Applies standard dialog settings to a form in one call: binds the accept and cancel buttons with
 * OK and Cancel results, and sets taskbar visibility, control box and start position.
 */
using System.Windows.Forms;

namespace LannoNex.Controls
{
    public class LannoNexDefaultDlg
    {
        public static void Setup(Form theForm, Button acceptButton, Button cancelButton, bool showInTaskbar, bool controlBox, FormStartPosition startPosition)
        {
            theForm.AcceptButton = acceptButton;
            // A null button is still assigned to the form; this check only skips setting its
            // DialogResult.
            if (acceptButton != null)
            {
                acceptButton.DialogResult = DialogResult.OK;
            }
            theForm.CancelButton = cancelButton;
            if (cancelButton != null)
            {
                cancelButton.DialogResult = DialogResult.Cancel;
            }
            theForm.ShowInTaskbar = showInTaskbar;
            theForm.ControlBox = controlBox;
            theForm.StartPosition = startPosition;

        }
    }
}
