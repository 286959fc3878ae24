/*
 * A bordered title strip whose label shows Prefix followed by Text, rebuilt whenever either one is
 * set. SetSelection switches between the system highlight colors and the normal control colors.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace LannoNex.Controls
{
    public partial class TitleBar : UserControl
    {
        #region Membership
        /// <summary>
        /// Both parts start empty, so setting only Text or only Prefix shows just that part.
        /// </summary>
        private string prefixString = "";
        private string textString = "";

        #endregion

        public TitleBar()
        {
            InitializeComponent();
        }

        private void TitleBar_Load(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// true uses the highlight colors and false the normal control colors, for both the
        /// background and the label.
        /// </summary>
        public void SetSelection(bool selected)
        {
            if (selected == true)
            {
                this.BackColor = System.Drawing.SystemColors.Highlight;
                label1.ForeColor = System.Drawing.SystemColors.HighlightText;
            }
            else
            {
                this.BackColor = System.Drawing.SystemColors.Control;
                label1.ForeColor = System.Drawing.SystemColors.ControlText;
            }
        }


        private void UpdateTitleText()
        {
            label1.Text = prefixString + textString;
        }

        #region Properties

        [System.ComponentModel.Browsable(true), System.ComponentModel.Description("Sets the prefix string to be displayed on the title bar.")]
        public string Prefix
        {
            get
            {
                return prefixString;
            }

            set
            {
                prefixString = value;
                UpdateTitleText();
            }
        }

        [System.ComponentModel.Browsable(true), System.ComponentModel.Description("Sets the text to be displayed on the title bar.")]
        public override string Text
        {
            get
            {
                return textString;
            }

            set
            {
                textString = value;
                UpdateTitleText();
            }
        }
        #endregion


    }
}
