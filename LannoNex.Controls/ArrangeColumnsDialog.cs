/*
 * Lets the user choose which list columns are shown and in what order, and applies each change to
 * a ListProviderColumns object as each button is clicked rather than when OK is pressed. On Load,
 * ReloadForm fills the dialog from currentListColumns: visible columns go to listBoxCurrent and
 * hidden named ones go to listBoxAvailable. The include, exclude and move handlers then keep both
 * list boxes, each column's Visible flag and its order in step through ColumnOrderChanged.
 * UpdateUI recomputes every button's Enabled state after each change, and the updating flag stops
 * selection events from calling it while a handler is partway through rearranging items.
 */
namespace LannoNex.Controls
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using LannoNex.Diagnostics;

    public class ArrangeColumnsDialog : Form
    {
        /// <summary>
        /// Configuration that Reset rebuilds from; the handlers edit only currentListColumns, and
        /// this object is read only through Copy in buttonReset_Click.
        /// </summary>
        private ListProviderColumns defaultListColumns;
        /// <summary>
        /// The object being edited and returned by Columns; buttonReset_Click replaces it with a
        /// copy of the defaults.
        /// </summary>
        private ListProviderColumns currentListColumns;
        /// <summary>
        /// True while code changes list contents or selection, so ListBox_SelectedIndexChanged
        /// skips UpdateUI until the change is finished and a single final UpdateUI runs.
        /// </summary>
        private bool updating;
        private IContainer components;
        private Button okButton;
        private Button cancelButton;
        private Label label1;
        private Button upButton;
        private Button downButton;
        private Label label2;
        private Button buttonReset;
        private Label label3;
        private ListBox listBoxAvailable;
        private Label label4;
        private ListBox listBoxCurrent;
        private Button buttonInclude;
        private Button buttonIncludeAll;
        private Button buttonExcludeAll;
        private Button buttonExclude;

        /// <summary>
        /// Constructs a new ArrangeColumnsDialog object.  The dialog contents
        /// will be setup with the data contained in the ListProviderColumns object.
        /// ListProviderColumns will provide column data for the dialog from the
        /// Columns collection, and will update the column list based on user 
        /// choices.
        /// </summary>
        /// <param name="currentListColumns">the ListProviderColumns object containing the
        /// initial column configuration</param>
        /// <param name="defaultListColumns">the ListProviderColumns object containing the
        /// default column configuration</param>
        public ArrangeColumnsDialog(ListProviderColumns currentListColumns,
                                    ListProviderColumns defaultListColumns)
        {
            // Both configurations are required: the dialog edits the first and rebuilds from the
            // second on Reset.
            if (currentListColumns == null)
            {
                throw new System.ArgumentNullException("currentListColumns cannot be null");
            }

            if (defaultListColumns == null)
            {
                throw new System.ArgumentNullException("defaultListColumns cannot be null");
            }

            this.currentListColumns = currentListColumns;
            this.defaultListColumns = defaultListColumns;

            InitializeComponent();
        }

        #region private methods
        /// <summary>
        /// Reloads the dialog with the contents of the columns provided.
        /// </summary>
        /// <param name="columns">the ListProviderColumns object containing the
        /// column configuration to display</param>
        private void ReloadForm(List<IListColumn> columns)
        {
            string methodName = "ArrangeColumnsDialog::ReloadForm";
            Logger.MethodStart(methodName);

            // Selection events raised by clearing and refilling the lists would each call
            // UpdateUI; the flag holds them off until the single call at the end.
            updating = true;
            this.listBoxCurrent.Items.Clear();
            this.listBoxAvailable.Items.Clear();
            // Left unsorted so the current list keeps the collection's order, which the up and
            // down buttons act on; listBoxAvailable is set Sorted in InitializeComponent, so
            // hidden columns appear alphabetically by their list text.
            this.listBoxCurrent.Sorted = false;

            foreach (IListColumn column in columns)
            {
                // Visible columns go to the current list; a hidden column with an empty
                // DisplayName lands in neither list, so the dialog offers no way to show it.
                if (column.Visible == true)
                {
                    this.listBoxCurrent.Items.Add(column);
                }
                else
                {
                    // don't add columns with no display name to the available list
                    if (column.DisplayName.Length > 0)
                    {
                        this.listBoxAvailable.Items.Add(column);
                    }
                }
            }

            // Focus and the first selection go to the available list when it has items, otherwise
            // to the first current column.
            if (this.listBoxAvailable.Items.Count > 0)
            {
                this.listBoxAvailable.SetSelected(0, true);
                this.listBoxAvailable.Focus();
            }
            else
            {
                this.listBoxCurrent.SetSelected(0, true);
                this.listBoxCurrent.Focus();
            }

            updating = false;

            UpdateUI();
            Logger.MethodEnd(methodName);
        }

        /// <summary>
        /// Refreshes the UI based on the data contained in the list boxes and
        /// the ListProviderColumns object.
        /// </summary>
        private void UpdateUI()
        {
            string methodName = "ArrangeColumnsDialog::UpdateUI";
            Logger.MethodStart(methodName);

            // Up and Down act on a single column: with several rows selected, or fewer than two
            // columns listed, both are disabled. Example: five columns with row 4 selected enables
            // Up and disables Down; row 0 selected does the reverse.
            if (this.listBoxCurrent.SelectedIndices.Count == 1 &&
                this.listBoxCurrent.Items.Count > 1)
            {
                if (this.listBoxCurrent.SelectedIndices[0] == 0)
                {
                    this.upButton.Enabled = false;
                }
                else
                {
                    this.upButton.Enabled = true;
                }

                if (this.listBoxCurrent.SelectedIndices[0] ==
                    this.listBoxCurrent.Items.Count - 1)
                {
                    this.downButton.Enabled = false;
                }
                else
                {
                    this.downButton.Enabled = true;
                }
            }
            else
            {
                this.upButton.Enabled = false;
                this.downButton.Enabled = false;
            }

            // Exclude and Include need a selection in their source list; the All variants need
            // only a non-empty source list.
            this.buttonExcludeAll.Enabled = this.listBoxCurrent.Items.Count > 0;
            this.buttonExclude.Enabled = this.listBoxCurrent.SelectedItems.Count > 0;

            this.buttonIncludeAll.Enabled = this.listBoxAvailable.Items.Count > 0;
            this.buttonInclude.Enabled = this.listBoxAvailable.SelectedItems.Count > 0;

            // The constructor rejects a null default, so Reset is enabled whenever this runs.
            this.buttonReset.Enabled = this.defaultListColumns != null ? true : false;

            // OK needs at least one column left in the current list.
            this.okButton.Enabled = this.listBoxCurrent.Items.Count > 0;

            Logger.MethodEnd(methodName);
        }

        /// <summary>
        /// The Columns that this dialog returns to the user.
        /// </summary>
        public ListProviderColumns Columns
        {
            // After Reset this is the copied default object, not the one passed to the
            // constructor.
            get { return this.currentListColumns; }
        }
        #endregion

        #region event handling methods
        private void ArrangeColumnsDialog_Load(object sender, EventArgs e)
        {
            // The lists are filled only once the form loads; buttonReset_Click reuses the same
            // routine.
            ReloadForm(this.currentListColumns);
        }

        /// <summary>
        /// Update the ListProviderColumns object to swap the selected column
        /// and the one above it in the current list, and then update UI.
        /// </summary>
        /// <param name="sender">the object which raised this event</param>
        /// <param name="e">the event arguments</param>
        private void upButton_Click(object sender, System.EventArgs e)
        {
            string methodName = "ArrangeColumnsDialog::upButton_Click";
            Logger.MethodStart(methodName);

            // Only the first selected row moves; UpdateUI enables the button only when exactly one
            // row is selected and it is not the top row.
            if (this.listBoxCurrent.SelectedIndices.Count > 0 &&
                this.listBoxCurrent.Items.Count > 1)
            {
                int selectedIndex = this.listBoxCurrent.SelectedIndices[0];
                
                if (selectedIndex > 0)
                {
                    this.updating = true;

                    IListColumn selectedColumn =
                        this.listBoxCurrent.Items[selectedIndex] as IListColumn;

                    IListColumn previousColumn =
                        (IListColumn)this.listBoxCurrent.Items[selectedIndex - 1];

                    // The selected column takes over its upper neighbour's DisplayIndex, and the
                    // list box then mirrors the move. Example: row 2 selected under a neighbour
                    // with DisplayIndex 1 calls ColumnOrderChanged(name, 1), then removes the item
                    // from row 2 and reinserts it at row 1.
                    this.currentListColumns.ColumnOrderChanged(selectedColumn.Name,
                        previousColumn.DisplayIndex);

                    this.listBoxCurrent.Items.RemoveAt(selectedIndex);

                    this.listBoxCurrent.Items.Insert(selectedIndex - 1,
                        selectedColumn);

                    // Row selectedIndex now holds the neighbour; deselecting it and selecting the
                    // moved column's new row keeps the same column selected for repeated clicks.
                    this.listBoxCurrent.SetSelected(selectedIndex, false);
                    this.listBoxCurrent.SetSelected(selectedIndex - 1, true);
					
                    this.updating = false;

                    UpdateUI();
                }
            }
            
            Logger.MethodEnd(methodName);
        }

        /// <summary>
        /// Update the ListProviderColumns object to swap the selected column
        /// and the one below it in the current list, and then update UI.
        /// </summary>
        /// <param name="sender">the object which raised this event</param>
        /// <param name="e">the event arguments</param>
        private void downButton_Click(object sender, System.EventArgs e)
        {
            string methodName = "ArrangeColumnsDialog::downButton_Click";
            Logger.MethodStart(methodName);

            if (this.listBoxCurrent.SelectedIndices.Count > 0 &&
                this.listBoxCurrent.Items.Count > 1)
            {
                int selectedIndex = this.listBoxCurrent.SelectedIndices[0];
                
                // The last row has nothing below it and stays put.
                if (selectedIndex  < this.listBoxCurrent.Items.Count - 1)
                {
                    this.updating = true;
					
                    IListColumn selectedColumn =
                        this.listBoxCurrent.Items[selectedIndex] as IListColumn;

                    IListColumn nextColumn =
                        (IListColumn)this.listBoxCurrent.Items[selectedIndex + 1];

                    // The column takes the DisplayIndex of the column below it, the same step as
                    // upButton_Click in the other direction.
                    this.currentListColumns.ColumnOrderChanged(selectedColumn.Name,
                        nextColumn.DisplayIndex);
					
                    this.listBoxCurrent.Items.RemoveAt(selectedIndex);

                    this.listBoxCurrent.Items.Insert(selectedIndex + 1,
                        selectedColumn);

                    // As in upButton_Click, the selection follows the moved column to its new row.
                    this.listBoxCurrent.SetSelected(selectedIndex, false);
                    this.listBoxCurrent.SetSelected(selectedIndex + 1, true);
					
                    this.updating = false;
                    UpdateUI();
                }
            }

            Logger.MethodEnd(methodName);
        }

        /// <summary>
        /// Update the ListProviderColumns object to remove the selected columns
        /// from the current list, and then update UI.
        /// </summary>
        /// <param name="sender">the object which raised this event</param>
        /// <param name="e">the event arguments</param>
        private void buttonExclude_Click(object sender, System.EventArgs e)
        {
            string methodName = "ArrangeColumnsDialog::buttonExclude_Click";
            Logger.MethodStart(methodName);

            // Always reads SelectedIndices[0] and loops until no row is selected, because removing
            // a row shifts the indices of every row after it.
            while (this.listBoxCurrent.SelectedIndices.Count > 0)
            {
                int selectedIndex = this.listBoxCurrent.SelectedIndices[0];

                IListColumn selectedColumn =
                    this.listBoxCurrent.Items[selectedIndex] as IListColumn;

                selectedColumn.Visible = false;
                this.listBoxAvailable.Items.Add(selectedColumn);

                // An excluded column is given position Count, one past the last index, so with six
                // columns the call passes 6.
                this.currentListColumns.ColumnOrderChanged(selectedColumn.Name,
                    this.currentListColumns.Count);

                this.listBoxCurrent.Items.Remove(selectedColumn);
            }

            UpdateUI();

            Logger.MethodEnd(methodName);
        }

        /// <summary>
        /// Update the ListProviderColumns object to remove all the columns
        /// from the current list, and then update UI.
        /// </summary>
        /// <param name="sender">the object which raised this event</param>
        /// <param name="e">the event arguments</param>
        private void buttonExcludeAll_Click(object sender, System.EventArgs e)
        {
            string methodName = "ArrangeColumnsDialog::buttonExcludeAll_Click";
            Logger.MethodStart(methodName);

            // Items are only read inside the loop and cleared afterwards, because removing them
            // during the foreach would change the collection being enumerated.
            foreach (object col in this.listBoxCurrent.Items)
            {
                IListColumn column = (IListColumn)col;
                column.Visible = false;
                this.listBoxAvailable.Items.Add(column);

                this.currentListColumns.ColumnOrderChanged(column.Name,
                    this.currentListColumns.Count);
            }

            this.listBoxCurrent.Items.Clear();

            UpdateUI();

            Logger.MethodEnd(methodName);
        }

        /// <summary>
        /// Update the ListProviderColumns object to move the selected columns
        /// from the available list to the current list, and then update UI.
        /// </summary>
        /// <param name="sender">the object which raised this event</param>
        /// <param name="e">the event arguments</param>
        private void buttonInclude_Click(object sender, System.EventArgs e)
        {
            string methodName = "ArrangeColumnsDialog::buttonInclude_Click";
            Logger.MethodStart(methodName);

            // Same first-selected-until-empty loop as buttonExclude_Click, since removing from the
            // available list shifts the indices.
            while (this.listBoxAvailable.SelectedIndices.Count > 0)
            {
                int selectedIndex = this.listBoxAvailable.SelectedIndices[0];

                IListColumn selectedColumn =
                    this.listBoxAvailable.Items[selectedIndex] as IListColumn;

                selectedColumn.Visible = true;

                // A newly included column goes after the last column in the current list: order is
                // that column's DisplayIndex plus one, or 0 when the list is empty. Example: a
                // last DisplayIndex of 3 gives order 4.
                int order = 0;

                if (this.listBoxCurrent.Items.Count > 0)
                {
                    IListColumn lastColumn =
                        (IListColumn)this.listBoxCurrent.Items[this.listBoxCurrent.Items.Count - 1];
                    order = lastColumn.DisplayIndex + 1;
                }

                this.currentListColumns.ColumnOrderChanged(selectedColumn.Name, order);

                // Appended before the next pass, so the next selected column reads this one as the
                // last column.
                this.listBoxCurrent.Items.Add(selectedColumn);
                this.listBoxAvailable.Items.Remove(selectedColumn);
            }

            UpdateUI();

            Logger.MethodEnd(methodName);
        }

        /// <summary>
        /// Update the ListProviderColumns object to move all the columns
        /// from the available list to the current list, and then update UI.
        /// </summary>
        /// <param name="sender">the object which raised this event</param>
        /// <param name="e">the event arguments</param>
        private void buttonIncludeAll_Click(object sender, System.EventArgs e)
        {
            string methodName = "ArrangeColumnsDialog::buttonIncludeAll_Click";
            Logger.MethodStart(methodName);

            // Same placement rule as buttonInclude_Click; the available list is cleared only after
            // the loop, for the same enumeration reason as buttonExcludeAll_Click.
            foreach (object col in this.listBoxAvailable.Items)
            {
                IListColumn column = (IListColumn)col;
                column.Visible = true;
				
                int order = 0;

                if (this.listBoxCurrent.Items.Count > 0)
                {
                    IListColumn lastColumn =
                        (IListColumn)this.listBoxCurrent.Items[this.listBoxCurrent.Items.Count - 1];
                    order = lastColumn.DisplayIndex + 1;
                }

                this.currentListColumns.ColumnOrderChanged(column.Name, order);
                this.listBoxCurrent.Items.Add(column);
            }

            this.listBoxAvailable.Items.Clear();

            UpdateUI();

            Logger.MethodEnd(methodName);
        }

        private void ListBox_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Skipped while a handler or ReloadForm has set updating.
            if (this.updating == false)
            {
                UpdateUI();
            }
        }

        /// <summary>
        /// Resets the dialog based on the set of columns initially provided. 
        /// </summary>
        /// <param name="sender">the object which raised this event</param>
        /// <param name="e">the event arguments</param>
        private void buttonReset_Click(object sender, System.EventArgs e)
        {
            string methodName = "ArrangeColumnsDialog::buttonReset_Click";
            Logger.MethodStart(methodName);

            // Editing continues on a copy of the defaults, and Columns returns that copy from now
            // on.
            this.currentListColumns = defaultListColumns.Copy();
            ReloadForm(this.currentListColumns);

            Logger.MethodEnd(methodName);
        }
        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Releases the designer's component container before the base Form cleanup.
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
        /// <summary>
        /// Both list boxes allow extended multi-selection and share ListBox_SelectedIndexChanged;
        /// okButton and cancelButton close the dialog through their DialogResult values, with no
        /// click handlers of their own.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ArrangeColumnsDialog));
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.upButton = new System.Windows.Forms.Button();
            this.downButton = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.buttonReset = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.listBoxAvailable = new System.Windows.Forms.ListBox();
            this.label4 = new System.Windows.Forms.Label();
            this.buttonInclude = new System.Windows.Forms.Button();
            this.buttonIncludeAll = new System.Windows.Forms.Button();
            this.buttonExcludeAll = new System.Windows.Forms.Button();
            this.buttonExclude = new System.Windows.Forms.Button();
            this.listBoxCurrent = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // okButton
            // 
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // upButton
            // 
            resources.ApplyResources(this.upButton, "upButton");
            this.upButton.Name = "upButton";
            this.upButton.UseVisualStyleBackColor = true;
            this.upButton.Click += new System.EventHandler(this.upButton_Click);
            // 
            // downButton
            // 
            resources.ApplyResources(this.downButton, "downButton");
            this.downButton.Name = "downButton";
            this.downButton.UseVisualStyleBackColor = true;
            this.downButton.Click += new System.EventHandler(this.downButton_Click);
            // 
            // label2
            // 
            this.label2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // buttonReset
            // 
            resources.ApplyResources(this.buttonReset, "buttonReset");
            this.buttonReset.Name = "buttonReset";
            this.buttonReset.UseVisualStyleBackColor = true;
            this.buttonReset.Click += new System.EventHandler(this.buttonReset_Click);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // listBoxAvailable
            // 
            this.listBoxAvailable.FormattingEnabled = true;
            resources.ApplyResources(this.listBoxAvailable, "listBoxAvailable");
            this.listBoxAvailable.Name = "listBoxAvailable";
            this.listBoxAvailable.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.listBoxAvailable.Sorted = true;
            this.listBoxAvailable.SelectedIndexChanged += new System.EventHandler(this.ListBox_SelectedIndexChanged);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // buttonInclude
            // 
            resources.ApplyResources(this.buttonInclude, "buttonInclude");
            this.buttonInclude.Name = "buttonInclude";
            this.buttonInclude.UseVisualStyleBackColor = true;
            this.buttonInclude.Click += new System.EventHandler(this.buttonInclude_Click);
            // 
            // buttonIncludeAll
            // 
            resources.ApplyResources(this.buttonIncludeAll, "buttonIncludeAll");
            this.buttonIncludeAll.Name = "buttonIncludeAll";
            this.buttonIncludeAll.UseVisualStyleBackColor = true;
            this.buttonIncludeAll.Click += new System.EventHandler(this.buttonIncludeAll_Click);
            // 
            // buttonExcludeAll
            // 
            resources.ApplyResources(this.buttonExcludeAll, "buttonExcludeAll");
            this.buttonExcludeAll.Name = "buttonExcludeAll";
            this.buttonExcludeAll.UseVisualStyleBackColor = true;
            this.buttonExcludeAll.Click += new System.EventHandler(this.buttonExcludeAll_Click);
            // 
            // buttonExclude
            // 
            resources.ApplyResources(this.buttonExclude, "buttonExclude");
            this.buttonExclude.Name = "buttonExclude";
            this.buttonExclude.UseVisualStyleBackColor = true;
            this.buttonExclude.Click += new System.EventHandler(this.buttonExclude_Click);
            // 
            // listBoxCurrent
            // 
            this.listBoxCurrent.FormattingEnabled = true;
            resources.ApplyResources(this.listBoxCurrent, "listBoxCurrent");
            this.listBoxCurrent.Name = "listBoxCurrent";
            this.listBoxCurrent.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.listBoxCurrent.SelectedIndexChanged += new System.EventHandler(this.ListBox_SelectedIndexChanged);
            // 
            // ArrangeColumnsDialog
            // 
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.buttonExclude);
            this.Controls.Add(this.buttonExcludeAll);
            this.Controls.Add(this.buttonIncludeAll);
            this.Controls.Add(this.buttonInclude);
            this.Controls.Add(this.listBoxCurrent);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.listBoxAvailable);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.buttonReset);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.downButton);
            this.Controls.Add(this.upButton);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.HelpButton = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ArrangeColumnsDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.ArrangeColumnsDialog_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
