/*
 * Modal dialog that asks for a domain, a user name and a password. GetCredentials creates the form
 * and pre-fills the three boxes from its ref arguments. It writes the edited values back only when
 * the dialog closes with OK. The OK and Cancel buttons close the dialog through their DialogResult
 * values, and Enter and Esc are bound to them; the title-bar box is hidden. Text and layout come
 * from the form's resources.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using LannoNex.General;
using LannoNex.Diagnostics;

namespace Valnenix.CLM.OEM
{
  /// <summary>
	/// FormCredentials for the ClientLicenseManager program.
	/// </summary>
	public class FormCredentials : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox tbxUserName;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox tbxPassword;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOkay;
		private System.ComponentModel.IContainer components = null;
    private Label label1;
    private TextBox tbxDomain;	/// <summary>
	  /// FormCredentials constructor.
	  /// </summary>
		public FormCredentials()
		{
			// The controls must exist before the shared UI setup and the accelerator pass below
			// use them.
			InitializeComponent();
      ValnenixDefaultUI.Setup( this, btnOkay, btnCancel );

      // Accelerator keys are assigned from the labels' resource texts after InitializeComponent
      // has loaded them.
      AcceleratorOrganiser accelOrg = new AcceleratorOrganiser();
      accelOrg.SetAcceleratedStringForControlText( label1, label1.Text );
      accelOrg.SetAcceleratedStringForControlText( label2, label2.Text );
      accelOrg.SetAcceleratedStringForControlText( label3, label3.Text );
    }

    /// <summary>
    /// Returns true only on OK; on cancel the ref arguments keep the values passed in. The password
    /// is left out of the start log, unlike caption, domain and user name.
    /// </summary>
    public static bool GetCredentials( IWin32Window parentWindow, string caption, ref string domain, ref string userName, ref string password )
    {
      string methodName = @"FormCredentials::GetCredentials";
      Logger.MethodStart( methodName, new object[] { caption, domain, userName } );

      bool result = false;

      try
      {
        // The form is disposed when this block ends, so its text boxes are read before then.
        using ( FormCredentials credentialsForm = new FormCredentials() )
        {
          credentialsForm.Text = caption;
          credentialsForm.tbxDomain.Text = domain;
          credentialsForm.tbxUserName.Text = userName;
          credentialsForm.tbxPassword.Text = password;

          if ( credentialsForm.ShowDialog( parentWindow ) == DialogResult.OK )
          {
            domain = credentialsForm.tbxDomain.Text;
            userName = credentialsForm.tbxUserName.Text;
            password = credentialsForm.tbxPassword.Text;
            result = true;
          }
        }

        return result;
      }
      finally
      {
        // Runs on both the return and an exception path, logging whatever result was reached.
        Logger.MethodEnd( methodName, result );
      }
    }	/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Components are released only on an explicit dispose, not during finalisation; the
			// base form is cleaned up in both cases.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
    /// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormCredentials));
            this.label2 = new System.Windows.Forms.Label();
            this.tbxUserName = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.tbxPassword = new System.Windows.Forms.TextBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOkay = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.tbxDomain = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // tbxUserName
            // 
            resources.ApplyResources(this.tbxUserName, "tbxUserName");
            this.tbxUserName.Name = "tbxUserName";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // tbxPassword
            // 
            resources.ApplyResources(this.tbxPassword, "tbxPassword");
            this.tbxPassword.Name = "tbxPassword";
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnOkay
            // 
            this.btnOkay.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources(this.btnOkay, "btnOkay");
            this.btnOkay.Name = "btnOkay";
            this.btnOkay.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // tbxDomain
            // 
            resources.ApplyResources(this.tbxDomain, "tbxDomain");
            this.tbxDomain.Name = "tbxDomain";
            // 
            // FormCredentials
            // 
            this.AcceptButton = this.btnOkay;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ControlBox = false;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.tbxDomain);
            this.Controls.Add(this.btnOkay);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.tbxPassword);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.tbxUserName);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormCredentials";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
            this.PerformLayout();

		}

    #endregion
  }
}
