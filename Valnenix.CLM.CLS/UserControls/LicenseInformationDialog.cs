/*
 * A WinForms dialog that shows license details and lets the user type or browse to a license file,
 * or a key code. It can also ask for a location, which is kept in the registry. Decisions belong
 * to an ILicenseInformationModel: the model fills the view through the ILicenseInformationView
 * setters, checks paths on Leave, FileOk and closing, and is told about text changes. The intended
 * order is: construct, assign Model, set the Show and Use flags, then show the form. Load reads
 * the flags to hide controls and resize the form. Closing with OK checks the location and asks the
 * model whether the dialog may close.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

using Valnenix.BrandSpecificServices.Services;
using Valnenix.CLM.CLS.Interfaces;
using Valnenix.CLM.Tokeniser;
using LannoNex.Controls;
using LannoNex.Controls.Licensing;
using LannoNex.Diagnostics;
using LannoNex.General;

namespace Valnenix.CLM.CLS.UserControls
{
	public class LicenseInformationDialog : Form, ILicenseInformationView, IMessageBoxView
	{
        /// <summary>
        /// Assigned only through the Model setter. The event handlers call it without a null check,
        /// so it must be set before the user can interact.
        /// </summary>
        private ILicenseInformationModel model = null;

        /// <summary>
        /// To be TRUE when the "License File Name" text box is filled by the user, not because of the form initialization.
        /// </summary>
        private bool myLicenseNameTouched;

        /// <summary>
        /// To keep track when the [Enter] key is pressed, the content of the
        /// "License File Name" text box before the key is pressed is stored here.
        /// </summary>
        private String licenseStringContentBeforeKeyPressed;

        /// <summary>
        /// To be true, when the [Enter] key is pressed in the "License File Name" text box.
        /// </summary>
        private bool enterPressed;

        /// <summary>
        /// Used only when ShowLocationDropDown is true, to read and store the location index.
        /// </summary>
        private IRegistryService regService;

        /// <summary>
        /// To be TRUE when location selection has an effect; when the initialisation of the form
        /// is done. When the form is initialized, the value is changed, and the SelectedIndexChanged
        /// event is just an effect of the initialization - it does not mean the user changed the value.
        /// </summary>
        private bool initializationDone;

        /// <summary>
        /// To be TRUE when the user changed the Location value on the form.
        /// </summary>
        public bool LocationHasChanged { get; set; }

        /// <summary>
        /// Owns the tooltip created in InitializeComponent, and Dispose releases it.
        /// </summary>
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private LicenseInformationControl licenseInformationControl1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel pnlLower;
        private System.Windows.Forms.Panel pnlOEM;
        private System.Windows.Forms.Panel pnlLicenseFileName;
        private HistoryComboBox hddLicenseFileName;
        private System.Windows.Forms.Label lblFileName;
        private System.Windows.Forms.Button btnBrowse;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.Button btnBuyNow;
        private System.Windows.Forms.Label labelLocation;

        private AcceleratorOrganiser acceleratorOrganiser = new AcceleratorOrganiser();
        private System.Windows.Forms.ComboBox comboBox_Location;
        private System.Windows.Forms.ToolTip toolTip_LocationDetails;

        /// <summary>
        /// The tooltip is assigned only after InitializeComponent has created the tooltip and the
        /// combo box. The accelerator strings are registered from the designer text before the
        /// default dialog setup runs.
        /// </summary>
        public LicenseInformationDialog(IRegistryService registryService )
		{
			using (ValnenixDefaultSetup defaultSetup = new ValnenixDefaultSetup(this))
			{
				InitializeComponent();

				acceleratorOrganiser.SetAcceleratedStringForControlText(lblFileName, lblFileName.Text);
				acceleratorOrganiser.SetAcceleratedStringForControlText(btnBuyNow, btnBuyNow.Text);

				defaultSetup.SetButtons(btnClose, btnCancel);
				LannoNexDefaultDlg.Setup(this, btnClose, btnCancel, false, true, FormStartPosition.CenterParent);
				myLicenseNameTouched = false;
			}
			enterPressed = false;
			LocationHasChanged = false;
			initializationDone = false;
			licenseStringContentBeforeKeyPressed = String.Empty;
			regService = registryService;
			SetLocationToolTipText();
		}

		/// <summary>
		/// Initialise runs first so the model can push the initial path and details. Then the
		/// history combo takes the model as its provider and loads its strings. Finally the touched
		/// flag is reset so that none of this counts as user input.
		/// </summary>
		public ILicenseInformationModel Model
		{
			set
			{
				model = value;
				// Initialise runs before the history provider is set.
				model.Initialise(this);
                this.hddLicenseFileName.HistoryProvider = this.model;
                this.hddLicenseFileName.LoadStrings();
                this.myLicenseNameTouched = false;
            }
		}

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            // take the current value of the text box signed "License File Name"
            String _licenseFileName = this.hddLicenseFileName.Text;
            
            // Take the path for the current license file
            String _title;
            String _filter;
            String _initialDirectory;
            String _filename;
            // The model derives the title, filter, start folder and file name from the current
            // text.
            this.model.GetBrowseDialogSettings(_licenseFileName, out _title, out _filter, out _initialDirectory, out _filename);

            this.openFileDialog1.InitialDirectory = _initialDirectory;
            this.openFileDialog1.FileName = _filename; 
            this.openFileDialog1.Filter = _filter;
            this.openFileDialog1.Title = _title;

            // show the window the user can use to select the license file
            if (DialogResult.OK == openFileDialog1.ShowDialog())
            {
                // Reached only if FileOk did not cancel, that is, if the model accepted the file.
                this.SetLicenseString(openFileDialog1.FileName);
            }
        }

        private void btnBuyNow_Click(object sender, EventArgs e)
        {
            model.BuyNowClicked();
        }

        /// <summary>
        /// Validation runs only for an OK close; Cancel closes without checks. The location is
        /// written to the registry before the model is asked, so it stays saved even when the model
        /// then cancels the close.
        /// </summary>
        private void LicenseInformationDialog_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (DialogResult != DialogResult.OK)
			{
				return;
			}

			if ( ShowLocationDropDown )
			{
				// An empty selection is possible because the list starts with no item chosen and
				// the registry may have no value.
				if ( comboBox_Location.SelectedIndex < 0 )
				{
					ShowMessageBox(Expander.ExpandTokenisedString(TokenisedStrings.STR_LIC_INFO_EMPTY_LOCATION_MESSAGE),
						Expander.ExpandTokenisedString(TokenisedStrings.STR_LIC_INFO_EMPTY_LOCATION_CAPTION),
						MessageBoxButtons.OK,
						MessageBoxIcon.Error);

					comboBox_Location.Focus();
					e.Cancel = true;

					return;
				}

				WriteLocationValueToTheRegistry();
			}

			// A false result keeps the dialog open with the text as entered.
			if ( !model.ViewClosing( hddLicenseFileName.Text ) )
			{
				e.Cancel = true;
				return;
			}
			
			// Both branches record the current text in the history in the same way.
			if (myLicenseNameTouched)
			{
				if ( UseLicenseKeyCode )
				{
					hddLicenseFileName.UpdateHistoryStrings(true);
				}
				else
				{
					hddLicenseFileName.UpdateHistoryStrings(true);
				}
			}
				
		}

		private void LicenseInformationDialog_FormClosed(object sender, FormClosedEventArgs e)
		{
			// Only an OK close reaches the model here, matching FormClosing.
			if (DialogResult == DialogResult.OK)
			{
				model.ViewClosed();
			}
		}

		private void comboBox_Location_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Ignores the changes that InitializeLocationComboBox makes while binding and
			// preselecting.
			if ( initializationDone )
			{
				LocationHasChanged = true;
			}
		}

        private void hddLicenseFileName_TextChanged(object sender, System.EventArgs e)
        {
            // Pressing Enter clicks Close and remembers the text. If the box then changes its own
            // text, the remembered text is put back. The flag is cleared before the assignment, so
            // the TextChanged that this raises does not restore again.
            if (enterPressed)
			{
				enterPressed = false;
				hddLicenseFileName.Text = licenseStringContentBeforeKeyPressed;
			}

            model.LicenseFilePath_TextChanged(hddLicenseFileName.Text);
            myLicenseNameTouched = true;
		}

        private void openFileDialog1_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling keeps the file dialog open when the model rejects the chosen file.
            e.Cancel = !model.BrowsedToFile(openFileDialog1.FileName);
        }
        
#region Implementation of ILicenseInformationView

        public AcceleratorOrganiser AccleratorOrganisers 
        { 
            get 
            {
                return this.acceleratorOrganiser; 
            }        
        }

        /// <summary>
        /// Counts as a user edit, so a browsed path goes into the history on an OK close.
        /// </summary>
        public void SetLicenseString(String licenseString)
        {
            this.hddLicenseFileName.Text = licenseString;
            this.myLicenseNameTouched = true;
        }

        public void SetProductName(String name)
        {
            this.licenseInformationControl1.lblAppNameVersion.Text = name;
        }

        /// <summary>
        /// The heights are captured before any resizing. Example: panel1 is 200, pnlLicenseFileName
        /// is 60, panel3 is 40 and oemUI is 80. Then pnlLower becomes 180 and the form becomes 380
        /// high. With no OEM control, pnlLower is 100 and the form 300.
        /// </summary>
        public void InsertOEMUI(UserControl oemUI)
        {
            int _originalPanel1Height = this.panel1.Height;
            int _originalPanelLicenseFilesNameHeight = this.pnlLicenseFileName.Height;
            
            // modify the size of the pnlLower
            if (null == oemUI)
            {
                this.pnlOEM.Visible = false;
                this.pnlLower.Height = _originalPanelLicenseFilesNameHeight + this.panel3.Height;
            }
            else
            {
                this.pnlOEM.Size = new System.Drawing.Size(this.pnlOEM.Width, oemUI.Height);

                // Insert the oemUI into pnlOEM
                this.pnlOEM.Controls.Add(oemUI);
                this.pnlLower.Height = this.pnlOEM.Height + _originalPanelLicenseFilesNameHeight + this.panel3.Height;

                // If we have an OEMUI then we dont want the license file name to be the one with the cursor in it.
                btnClose.Focus();

                oemUI.Dock = DockStyle.Fill;
            }


            // modify the size of the dialog
            this.Size = new System.Drawing.Size(this.Size.Width, this.pnlLower.Height + _originalPanel1Height);
        }

        public void SetEdition(String edition)
        {
            this.licenseInformationControl1.lblEdition.Text = edition;
        }

        public void SetClsActiveMessage(String message)
        {
            this.licenseInformationControl1.lblClsActiveMessage.Text = message;
        }

        public void SetLicenseDetailsTitle(String header)
        {
            this.licenseInformationControl1.lblLicenseDetails.Text = header;
        }

        public void SetLicenseDetails(ReadOnlyCollection<String> details)
        {
            // Copied into an array because the rich text box's Lines property takes a string
            // array.
            String[] _detailsBuffer = new String[details.Count];
            details.CopyTo(_detailsBuffer, 0);
            this.licenseInformationControl1.rtbLicenseDetails.Lines = _detailsBuffer;
        }
#endregion

#region Implementation of IMessageBoxView
        public IWin32Window WindowHandle
		{
			get { return this; }
		}

		public DialogResult ShowMessageBox( string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon )
		{
			// Owned by this form, so the box stays in front of the dialog.
			return MessageBox.Show( this, message, caption, buttons, icon );
		}
#endregion

        /// <summary>
        /// Read in Load, so this must be set before the form is shown.
        /// </summary>
        public bool ShowBuyNowButton
        {
            get;
            set;
        }

        public bool UseLicenseKeyCode
        {
            get;
            set;
        }

        /// <summary>
        /// Read both in Load and in FormClosing, so it decides both whether the location is shown
        /// and whether it is required.
        /// </summary>
        public bool ShowLocationDropDown
        {
            get;
            set;
        }

        private void LicenseInformationDialog_Load(object sender, EventArgs e)
        {
            this.btnBuyNow.Visible = ShowBuyNowButton;
            this.btnBuyNow.Enabled = ShowBuyNowButton;
            this.btnBrowse.Visible = !UseLicenseKeyCode;
            this.btnBrowse.Enabled = !UseLicenseKeyCode;

            this.comboBox_Location.Visible = ShowLocationDropDown;
            this.labelLocation.Visible = ShowLocationDropDown;

			if ( ShowLocationDropDown )
			{
				InitializeLocationComboBox();
			}
			else
			{
				// Run only once, from Load, so the hidden row's height is removed once.
				AdjustWindowHeightForHiddenLocation();
			}

            AdjustHddLicenseFileName();
        }

		/// <summary>
		/// When the "Browse..." button is hidden, the combobox "Licence File Name" is supposed to be
		/// longer. This method resizes the combobox as needed.
		/// </summary>
        private void AdjustHddLicenseFileName()
        {
            // Stretches the box to the right edge of the hidden Browse button. Example: Browse at
            // X 300 with width 75 and the box at X 100 gives a width of 275.
            if(false == this.btnBrowse.Visible)
            {
                this.hddLicenseFileName.DropDownStyle = ComboBoxStyle.Simple;

                int _width = this.btnBrowse.Location.X 
                    + this.btnBrowse.Width 
                    - this.hddLicenseFileName.Location.X;

                this.hddLicenseFileName.Width = _width;
            }
        }

		/// <summary>
		/// Wired to SelectedIndexChanged, SelectionChangeCommitted, Click and Enter, so any
		/// interaction with the box marks it as touched.
		/// </summary>
		private void LicenseFileNameTouched(object sender, EventArgs e)
		{
			myLicenseNameTouched = true;
		}

		private void LicenseInformationDialog_Shown(object sender, EventArgs e)
		{
			// Clears the flag set by events raised while the form loaded and first received focus.
			myLicenseNameTouched = false;
		}

		/// <summary>
		/// This method checks for validity the user-provided value in the License File Name
		/// box. It doesn't check for validity when there is no input or the input consists of spaces.
		/// It doesn't check validity when the first control that receives focus is Cancel or Close
		/// control (URS-PSC-507).
		/// </summary>
		private void hddLicenseFileName_Leave(object sender, EventArgs e)
		{
			bool _emptyInput = String.IsNullOrEmpty(hddLicenseFileName.Text) || 
				hddLicenseFileName.Text.Trim().Length == 0;

			// Focus moving to Cancel, Close or Browse skips the check, so the user can leave
			// without a validation prompt.
			bool _closing = btnCancel.ContainsFocus || btnClose.ContainsFocus || btnBrowse.ContainsFocus;

			if(!_emptyInput && ! _closing)
			{
				model.CheckLicenseIsValid(hddLicenseFileName.Text);
				myLicenseNameTouched = true;
			}
		}

		private void hddLicenseFileName_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				// Close is clicked before the flag and text are saved. The TextChanged handler
				// relies on both afterwards.
				btnClose.PerformClick();
				enterPressed = true;
				licenseStringContentBeforeKeyPressed = hddLicenseFileName.Text;
			}
		}

		#region Handling Location Combo box

		private void InitializeLocationComboBox()
		{
			PopulateLocationComboBoxWithValues();

			int _locationIndex = -1;

			try
			{
				// A missing or unreadable value is logged and becomes -1, which leaves nothing
				// selected and forces a choice before an OK close.
				_locationIndex = regService.ReadData<Int32>(Expander.ExpandTokenisedString(TokenisedStrings.STR_REGISTRY_LOCATION_KEY_NAME));
			}
			catch ( Exception )
			{
				Logger.Write("Reading the Location value failed. The value may be not defined yet.", TraceLevel.Warning);
				_locationIndex = -1;
			}

			if ( _locationIndex >= 0 )
			{
				comboBox_Location.SelectedIndex = _locationIndex;
			}

			// Set only after the preselection, so later index changes count as user changes.
			initializationDone = true;
		}

		private void PopulateLocationComboBoxWithValues()
		{
			comboBox_Location.DataSource = LocationDetail.GetPossibleLocations();
			// Binding a DataSource normally selects the first item, so this clears it to force an
			// explicit choice.
			comboBox_Location.SelectedIndex = -1;
		}

		private void WriteLocationValueToTheRegistry()
		{
			try
			{
				// The registry gets the item's NumericValue. A null item makes this throw, and the
				// catch below logs it.
				int _chosenValue = (comboBox_Location.SelectedItem as LocationDetail).NumericValue;
				regService.SaveData(Expander.ExpandTokenisedString(TokenisedStrings.STR_REGISTRY_LOCATION_KEY_NAME),_chosenValue);
			}
			catch (Exception ex)
			{
				// Failures are only logged, so the dialog still closes.
				Logger.Write("Preserving the Location value failed: " + ex.Message, TraceLevel.Error);
				// There is nothing else we can do - we shouldn't prevent the CLS from closing just because of this.
			}
		}

		private void AdjustWindowHeightForHiddenLocation()
		{
			// Both panels shrink by the same amount, keeping the lower panel in step with its
			// child.
			pnlLicenseFileName.Height -= comboBox_Location.Height;
			pnlLower.Height -= comboBox_Location.Height;
		}

		private void SetLocationToolTipText()
		{
			toolTip_LocationDetails.SetToolTip(comboBox_Location, Expander.ExpandTokenisedString(TokenisedStrings.STR_LIC_INFO_LOCATION_TOOLTIP));
		}

		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Disposes the container that holds the tooltip before the base form releases its
			// controls.
			if( disposing && (components != null) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

        /// <summary>
        /// Designer-generated layout. Close is the AcceptButton and has no DialogResult of its own
        /// here. Cancel returns DialogResult.Cancel. The file-name box keeps up to 5 history
        /// entries and offers file-system autocompletion. All the event handlers above are wired
        /// here.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LicenseInformationDialog));
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.panel1 = new System.Windows.Forms.Panel();
            this.licenseInformationControl1 = new Valnenix.CLM.CLS.UserControls.LicenseInformationControl();
            this.pnlLower = new System.Windows.Forms.Panel();
            this.pnlOEM = new System.Windows.Forms.Panel();
            this.pnlLicenseFileName = new System.Windows.Forms.Panel();
            this.comboBox_Location = new System.Windows.Forms.ComboBox();
            this.hddLicenseFileName = new LannoNex.Controls.HistoryComboBox();
            this.labelLocation = new System.Windows.Forms.Label();
            this.lblFileName = new System.Windows.Forms.Label();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.panel3 = new System.Windows.Forms.Panel();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.btnBuyNow = new System.Windows.Forms.Button();
            this.toolTip_LocationDetails = new System.Windows.Forms.ToolTip(this.components);
            this.panel1.SuspendLayout();
            this.pnlLower.SuspendLayout();
            this.pnlLicenseFileName.SuspendLayout();
            this.panel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.DefaultExt = "INI";
            this.openFileDialog1.FileName = "openFileDialog1";
            this.openFileDialog1.RestoreDirectory = true;
            this.openFileDialog1.FileOk += new System.ComponentModel.CancelEventHandler(this.openFileDialog1_FileOk);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.licenseInformationControl1);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // licenseInformationControl1
            // 
            resources.ApplyResources(this.licenseInformationControl1, "licenseInformationControl1");
            this.licenseInformationControl1.Name = "licenseInformationControl1";
            this.licenseInformationControl1.TabStop = false;
            // 
            // pnlLower
            // 
            this.pnlLower.Controls.Add(this.pnlOEM);
            this.pnlLower.Controls.Add(this.pnlLicenseFileName);
            this.pnlLower.Controls.Add(this.panel3);
            resources.ApplyResources(this.pnlLower, "pnlLower");
            this.pnlLower.Name = "pnlLower";
            // 
            // pnlOEM
            // 
            resources.ApplyResources(this.pnlOEM, "pnlOEM");
            this.pnlOEM.Name = "pnlOEM";
            // 
            // pnlLicenseFileName
            // 
            this.pnlLicenseFileName.Controls.Add(this.comboBox_Location);
            this.pnlLicenseFileName.Controls.Add(this.hddLicenseFileName);
            this.pnlLicenseFileName.Controls.Add(this.labelLocation);
            this.pnlLicenseFileName.Controls.Add(this.lblFileName);
            this.pnlLicenseFileName.Controls.Add(this.btnBrowse);
            resources.ApplyResources(this.pnlLicenseFileName, "pnlLicenseFileName");
            this.pnlLicenseFileName.Name = "pnlLicenseFileName";
            // 
            // comboBox_Location
            // 
            this.comboBox_Location.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_Location.FormattingEnabled = true;
            resources.ApplyResources(this.comboBox_Location, "comboBox_Location");
            this.comboBox_Location.Name = "comboBox_Location";
            this.comboBox_Location.SelectedIndexChanged += new System.EventHandler(this.comboBox_Location_SelectedIndexChanged);
            // 
            // hddLicenseFileName
            // 
            resources.ApplyResources(this.hddLicenseFileName, "hddLicenseFileName");
            this.hddLicenseFileName.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
            this.hddLicenseFileName.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.FileSystem;
            this.hddLicenseFileName.HistoryProvider = null;
            this.hddLicenseFileName.IgnoreCase = false;
            this.hddLicenseFileName.MaxHistoryCount = 5;
            this.hddLicenseFileName.Name = "hddLicenseFileName";
            this.hddLicenseFileName.SelectedIndexChanged += new System.EventHandler(this.LicenseFileNameTouched);
            this.hddLicenseFileName.SelectionChangeCommitted += new System.EventHandler(this.LicenseFileNameTouched);
            this.hddLicenseFileName.TextChanged += new System.EventHandler(this.hddLicenseFileName_TextChanged);
            this.hddLicenseFileName.Click += new System.EventHandler(this.LicenseFileNameTouched);
            this.hddLicenseFileName.Enter += new System.EventHandler(this.LicenseFileNameTouched);
            this.hddLicenseFileName.Leave += new System.EventHandler(this.hddLicenseFileName_Leave);
            this.hddLicenseFileName.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.hddLicenseFileName_PreviewKeyDown);
            // 
            // labelLocation
            // 
            resources.ApplyResources(this.labelLocation, "labelLocation");
            this.labelLocation.Name = "labelLocation";
            // 
            // lblFileName
            // 
            resources.ApplyResources(this.lblFileName, "lblFileName");
            this.lblFileName.Name = "lblFileName";
            // 
            // btnBrowse
            // 
            resources.ApplyResources(this.btnBrowse, "btnBrowse");
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.btnCancel);
            this.panel3.Controls.Add(this.btnClose);
            this.panel3.Controls.Add(this.btnBuyNow);
            resources.ApplyResources(this.panel3, "panel3");
            this.panel3.Name = "panel3";
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnClose
            // 
            resources.ApplyResources(this.btnClose, "btnClose");
            this.btnClose.Name = "btnClose";
            this.btnClose.UseVisualStyleBackColor = true;
            // 
            // btnBuyNow
            // 
            resources.ApplyResources(this.btnBuyNow, "btnBuyNow");
            this.btnBuyNow.Name = "btnBuyNow";
            this.btnBuyNow.UseVisualStyleBackColor = true;
            this.btnBuyNow.Click += new System.EventHandler(this.btnBuyNow_Click);
            // 
            // LicenseInformationDialog
            // 
            this.AcceptButton = this.btnClose;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.pnlLower);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LicenseInformationDialog";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.LicenseInformationDialog_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.LicenseInformationDialog_FormClosed);
            this.Load += new System.EventHandler(this.LicenseInformationDialog_Load);
            this.Shown += new System.EventHandler(this.LicenseInformationDialog_Shown);
            this.panel1.ResumeLayout(false);
            this.pnlLower.ResumeLayout(false);
            this.pnlLicenseFileName.ResumeLayout(false);
            this.pnlLicenseFileName.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
	}
}
