using System.Windows.Forms;

namespace LannoNex.General
{
    /// <summary>
    /// Standard dialog setup: the OK button accepts the form (Enter) and closes it with OK, the
    /// cancel button cancels it (Esc) and closes it with Cancel.
    /// </summary>
    public static class ValnenixDefaultUI
    {
        public static void Setup(Form form, Button okButton, Button cancelButton)
        {
            form.AcceptButton = okButton;
            okButton.DialogResult = DialogResult.OK;
            form.CancelButton = cancelButton;
            cancelButton.DialogResult = DialogResult.Cancel;
        }
    }
}
