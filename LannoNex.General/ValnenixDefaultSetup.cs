using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace LannoNex.General
{
    /// <summary>
    /// Wraps the building of a form or user control: layout is suspended while it lives, and when
    /// disposed the buttons named through SetButtons get the standard button size and layout
    /// resumes.
    /// </summary>
    public class ValnenixDefaultSetup : IDisposable
    {
        private static readonly Size DefaultButtonSize = new Size(75, 23);

        private readonly Control myControl;
        private readonly List<Button> myButtons = new List<Button>();

        public ValnenixDefaultSetup(Control control)
        {
            myControl = control;
            myControl.SuspendLayout();
        }

        public void SetButtons(Button acceptButton, Button cancelButton)
        {
            foreach (Button button in new Button[] { acceptButton, cancelButton })
            {
                if (button != null && !myButtons.Contains(button))
                {
                    myButtons.Add(button);
                }
            }
        }

        public void Dispose()
        {
            foreach (Button button in myButtons)
            {
                button.Size = DefaultButtonSize;
            }
            myControl.ResumeLayout(true);
        }
    }
}
