namespace LannoNex.Controls
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    /// <summary>
    /// A banner strip with a left and a right picture over a background fill image. Its height
    /// always follows the left picture.
    /// </summary>
    public class ApplicationBanner : UserControl
    {
        private IContainer components;
        private PictureBox leftImage;
        private PictureBox rightImage;

        /// <summary>
        /// Constructor for the ApplicationBanner object.
        /// </summary>
        public ApplicationBanner()
        {
            InitializeComponent();
        }

        #region public methods
        /// <summary>
        /// Initialize ApplicationBanner.
        /// </summary>
        /// <param name="right">the right side bitmap to display at the upper right
        /// of the control</param>
        /// <param name="left">the left side bitmap to display at the upper left
        /// of the control</param>
        /// <param name="fill">the fill image to use for the background image of 
        /// the control</param>
        public void InitializeBanner(Bitmap right, Bitmap left, Bitmap fill)
        {
            // Fuchsia pixels become transparent so the fill shows through around the picture.
            // MakeTransparent changes the bitmap passed in, so any other user of that bitmap sees
            // the change too.
            right.MakeTransparent(Color.Fuchsia);
            this.rightImage.Image = right;
		
            left.MakeTransparent(Color.Fuchsia);
            this.leftImage.Image = left;

            this.BackgroundImage = fill;

            // The control can't shrink narrower than both pictures side by side. For example, a
            // 300 px left and a 200 px right picture give a 500 px minimum width.
            this.MinimumSize = new Size(this.leftImage.Width + this.rightImage.Width,
                this.leftImage.Height);
            
        }
        #endregion

        #region event handling methods
        /// <summary>
        /// This method is called whenever the control is resized, and will 
        /// resize the control to the same height as the leftImage.
        /// </summary>
        /// <param name="sender">the object which raised this event</param>
        /// <param name="e">the event arguments</param>
        private void ApplicationBanner_Resize(object sender, EventArgs e)
        {
            // This pins the height to the left picture, so a resize can only change the width.
            this.Height = this.leftImage.Height;
        }
        private void ApplicationBanner_SizeChanged(object sender, System.EventArgs e)
        {

        }
        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ApplicationBanner));
            this.leftImage = new System.Windows.Forms.PictureBox();
            this.rightImage = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.leftImage)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.rightImage)).BeginInit();
            this.SuspendLayout();
            // 
            // leftImage
            // 
            resources.ApplyResources(this.leftImage, "leftImage");
            this.leftImage.Name = "leftImage";
            this.leftImage.TabStop = false;
            // 
            // rightImage
            // 
            resources.ApplyResources(this.rightImage, "rightImage");
            this.rightImage.Name = "rightImage";
            this.rightImage.TabStop = false;
            // 
            // ApplicationBanner
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.rightImage);
            this.Controls.Add(this.leftImage);
            this.Name = "ApplicationBanner";
            this.Resize += new System.EventHandler(this.ApplicationBanner_Resize);
            this.SizeChanged += new System.EventHandler(this.ApplicationBanner_SizeChanged);
            ((System.ComponentModel.ISupportInitialize)(this.leftImage)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.rightImage)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
