using System.Collections.Generic;
using System.Windows.Forms;

namespace LannoNex.General
{
    /// <summary>
    /// Hands out keyboard accelerators (the letter after '&amp;') so that no two controls given to
    /// the same organiser share one. Pass one organiser to every part that adds controls to a form.
    /// </summary>
    public class AcceleratorOrganiser
    {
        private readonly List<char> myUsedAccelerators = new List<char>();

        /// <summary>
        /// Sets the control's text with an accelerator. A text that already names one keeps it and
        /// its letter is taken; otherwise the first letter or digit not yet taken gets the '&amp;'.
        /// When every letter of the text is taken, the text is set without an accelerator.
        /// </summary>
        public void SetAcceleratedStringForControlText(Control control, string text)
        {
            control.Text = AcceleratedString(text);
        }

        private string AcceleratedString(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            // "&&" is a literal ampersand; "&x" marks x as the accelerator.
            for (int i = 0; i < text.Length - 1; i++)
            {
                if (text[i] == '&')
                {
                    if (text[i + 1] != '&')
                    {
                        myUsedAccelerators.Add(char.ToUpperInvariant(text[i + 1]));
                        return text;
                    }
                    i++;
                }
            }

            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '&')
                {
                    i++;
                    continue;
                }
                char candidate = char.ToUpperInvariant(text[i]);
                if (char.IsLetterOrDigit(candidate) && !myUsedAccelerators.Contains(candidate))
                {
                    myUsedAccelerators.Add(candidate);
                    return text.Insert(i, "&");
                }
            }
            return text;
        }
    }
}
