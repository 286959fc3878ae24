namespace LannoNex.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    partial class ProgressDialog : System.Windows.Forms.Form
    {
        #region Constants

        const int MF_BYPOSITION = 1024;

        private const int PROGRESS_BAR_BUFFER = 15;
        private const int CANCEL_BUTTON_BUFFER = 50;
        private const int DEFAULT_DIALOG_WIDTH = 475;
        private const int DEFAULT_DIALOG_HEIGHT_TOTD = 255;
        private const int DEFAULT_DIALOG_HEIGHT = 135;      // Shorter height since we have no Tip of the Day shown
        #endregion

        #region UIDLL Imports

        [DllImport("User32")]
        private static extern int RemoveMenu(IntPtr hMenu, int nPosition, int wFlags);

        [DllImport("User32")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("User32")]
        private static extern int GetMenuItemCount(IntPtr hWnd);
        #endregion

        #region Private Consts

        private readonly string TOTD_PATH = System.IO.Path.Combine(Application.StartupPath, "Totd");
        private readonly string TOTD_WILDCARD_SEARCH = "*.bmp";
        private int DEFAULT_DIALOG_TOP_BUFFER = 20;

        #endregion

        #region Private Class Variables

        private System.Threading.ManualResetEvent closed =
            new System.Threading.ManualResetEvent(false);
        private System.Threading.ManualResetEvent loadDialog =
            new System.Threading.ManualResetEvent(false);

        // Maintain a list of the controls when they get added to the panel
        private Dictionary<int, IProgressControl> progressControls = new Dictionary<int, IProgressControl>();

        private bool showTipOfTheDay = true;
        private bool modal = true;
        // If your container is holding the dialog offscreen and doesn't want the user closing the dialog
        private bool promptOnClosing = true;

        // To begin, the default progress id is an initial value
        private int defaultProgressId = Int32.MinValue;

        #endregion

        #region Initialization

        public ProgressDialog()
        {
            this.InitializeComponent();

            this.offScreen = GetOffscreenPoint();
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProgressDialog));
            this.btnCancel = new System.Windows.Forms.Button();
            this.tipOfTheDayPictureBox = new System.Windows.Forms.PictureBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.marqueeControl0 = new LannoNex.Controls.MarqueeControl();
            this.pc0 = new LannoNex.Controls.ProgressControl();
            ((System.ComponentModel.ISupportInitialize)(this.tipOfTheDayPictureBox)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // tipOfTheDayPictureBox
            // 
            resources.ApplyResources(this.tipOfTheDayPictureBox, "tipOfTheDayPictureBox");
            this.tipOfTheDayPictureBox.Name = "tipOfTheDayPictureBox";
            this.tipOfTheDayPictureBox.TabStop = false;
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Controls.Add(this.marqueeControl0);
            this.panel1.Controls.Add(this.tipOfTheDayPictureBox);
            this.panel1.Controls.Add(this.btnCancel);
            this.panel1.Controls.Add(this.pc0);
            this.panel1.Name = "panel1";
            // 
            // marqueeControl0
            // 
            resources.ApplyResources(this.marqueeControl0, "marqueeControl0");
            this.marqueeControl0.Name = "marqueeControl0";
            // 
            // pc0
            // 
            resources.ApplyResources(this.pc0, "pc0");
            this.pc0.Name = "pc0";
            // 
            // ProgressDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ControlBox = false;
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "ProgressDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.ProgressDialog_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.ProgressDialog_FormClosed);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ProgressDialog_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.tipOfTheDayPictureBox)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        #region Enum
        internal enum ProcessState
        {
            Working,
            Canceled,
            Closing
        };
        #endregion

        #region Controls

        private ProgressControl pc0;
        private Button btnCancel;
        private PictureBox tipOfTheDayPictureBox;
        private Panel panel1;
        private MarqueeControl marqueeControl0;
        private System.ComponentModel.IContainer components;
        #endregion
    }
}
