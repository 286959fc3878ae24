namespace LannoNex.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;

    public partial class ProgressDialog : Form
    {
        #region Private Class Variables

        /// <summary>
        /// Starts as Working, the first enum member.
        /// </summary>
        private ProcessState state;
        private CancelDialog cancelDialog;
        private IAsyncOperation opInfo;
        private System.Drawing.Point offScreen;

        #endregion

        #region ShowDialog method

        /// <summary>
        /// Order matters here. Handlers are wired and existing bars loaded before Set starts the
        /// operation. closed is reset so ClosedEvent waiters block until this showing closes. When
        /// modal, Set must come before base.ShowDialog, which blocks until close. When modeless,
        /// Show runs first so the window exists before progress arrives.
        /// </summary>
        public void ShowDialog(IWin32Window owner, IAsyncOperation opInfo)
        {
            if (opInfo == null)
            {
                throw new ArgumentNullException("opInfo");
            }

            this.opInfo = opInfo;

            // Wire-up
            opInfo.ProgressAdded += opInfo_ProgressAdded;
            opInfo.ProgressUpdated += opInfo_ProgressUpdated;
            opInfo.Completed += opInfo_Completed;

            // Test cancelability
            this.btnCancel.Visible = opInfo.Cancelable;

            // First load it up
            this.LoadProgressInfo(opInfo);

            // Clean-up
            this.closed.Reset();

            if (this.modal)
            {
                // Now, run the thread.
                opInfo.Set();

                base.ShowDialog(owner);
            }
            else
            {
                this.ShowIcon = true;
                this.ShowInTaskbar = true;
                // Removes the last system-menu item by position. Reading Handle creates the window
                // handle if it does not exist yet.
                this.DisableCloseBox();

                this.Show(owner);

                // Now, run the thread.
                opInfo.Set();
            }

        }
        #endregion

        #region CompleteAndClose method

        /// <summary>
        /// This is used by the Completed event.  You may want to avoid
        /// using this method externally.
        /// </summary>
        public void CompleteAndClose()
        {
            // A pending cancel prompt is closed first. state becomes Closing so FormClosing lets
            // this close go through.
            if (this.cancelDialog != null)
            {
                // Get outta here
                this.cancelDialog.Close();
                this.cancelDialog = null;
            }

            this.state = ProcessState.Closing;
            this.Close();
        }
        #endregion

        #region GetOffScreenPoint method

        /// <summary>
        /// Load parks the dialog here when no bars exist yet. The progress handlers centre it once
        /// bars arrive.
        /// </summary>
        private Point GetOffscreenPoint()
        {
            return new Point(-5000, -5000);
        }
        #endregion

        #region DisableCloseBox method

        private void DisableCloseBox()
        {
            // Get system menu handle
            IntPtr systemMenu = GetSystemMenu(this.Handle, false);

            // Get the number of menu items
            int menuItemCount = GetMenuItemCount(systemMenu);

            // Remove close
            RemoveMenu(systemMenu, menuItemCount - 1, MF_BYPOSITION);
        }
        #endregion

        #region LoadProgressInfo method

        private void LoadProgressInfo(IAsyncOperation op)
        {
            this.Text = op.Title;

            this.progressControls.Clear();

            if (op.ProgressInfo == null || op.ProgressInfo.Count == 0)
            {
                return;
            }

            for (int i = 0; i < op.ProgressInfo.Count; i++)
            {
                this.AddProgressBar(op.ProgressInfo[i], i);
            }
        }

        #endregion

        #region AddProgressBar method

        private void AddProgressBar(ProgressInfo info, int barNumber)
        {
            // The first bar reuses the designer's pc0 or marqueeControl0, and its id becomes
            // defaultProgressId. Later bars are new controls stacked 15 px below the previous one,
            // and the panel grows by 50 px for each.
            if (this.defaultProgressId == Int32.MinValue)
            {
                // First bar - initialize info
                if (info.ProgressStageType == ProgressStageType.Percentage)
                {
                    pc0.Visible = true;
                    marqueeControl0.Visible = false;

                    pc0.SetStatusLineCount(info.StatusLineCount);
                    pc0.Status = info.Status;
                    pc0.PercentageComplete = info.PercentageComplete;

                    this.progressControls.Add(info.Id, pc0);
                }
                else if (info.ProgressStageType == ProgressStageType.Marquee)
                {
                    pc0.Visible = false;
                    marqueeControl0.Visible = true;

                    marqueeControl0.SetStatusLineCount(info.StatusLineCount);
                    marqueeControl0.Status = info.Status;

                    this.progressControls.Add(info.Id, marqueeControl0);
                }

                this.defaultProgressId = info.Id;
            }
            else
            {
                // Subsequent bars
                IProgressControl pc = null;

                if (info.ProgressStageType == ProgressStageType.Percentage)
                {
                    pc = new ProgressControl();
                }
                else if (info.ProgressStageType == ProgressStageType.Marquee)
                {
                    pc = new MarqueeControl();
                }

                pc.Name = "pc" + barNumber;

                // The previous bar is found by name, so bars must be numbered consecutively from
                // 0. The handlers pass progressControls.Count as the number.
                string prevBarNumber = "pc" + (barNumber - 1);

                pc.Left = panel1.Controls[prevBarNumber].Left;
                pc.Top = panel1.Controls[prevBarNumber].Bottom + PROGRESS_BAR_BUFFER;

                pc.SetStatusLineCount(info.StatusLineCount);
                pc.Status = info.Status;
                pc.PercentageComplete = info.PercentageComplete;

                this.progressControls.Add(info.Id, pc);

                this.panel1.Controls.Add(pc.Control);

                pc0.Width = pc.Control.Width;
                panel1.Height += CANCEL_BUTTON_BUFFER;
            }

            this.Invalidate();
        }
        #endregion

        #region CancelOperation method

        /// <summary>
        /// The worker is held while the user is asked. Release in finally runs whether the answer
        /// is Yes, No or an exception. Cancel is issued only from Working, so a second Yes does
        /// nothing more.
        /// </summary>
        private void CancelOperation()
        {
            CancelDialog shown = null;
            try
            {
                // Hold up the thread while we verify that they want to cancel
                this.opInfo.Hold();

                this.cancelDialog = shown = new CancelDialog();

                if (DialogResult.Yes == this.cancelDialog.ShowDialog(this))
                {
                    this.Cursor = Cursors.WaitCursor;

                    // Ensures the GUI has a chance to repaint/update during cancel.
                    Application.DoEvents();

                    this.cancelDialog = null;

                    if (this.state == ProcessState.Working)
                    {
                        // Now, interrupt and cancel the thread
                        this.opInfo.Cancel();

                        // Don't let them click again
                        this.btnCancel.Enabled = false;

                        this.state = ProcessState.Canceled;
                    }
                }
            }
            finally
            {
                this.Cursor = Cursors.Default;
                if (shown != null)
                {
                    shown.Dispose();
                    this.cancelDialog = null;
                }

                // Release the thread
                this.opInfo.Release();
            }
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// The user can modify the ProgressInfo array inside the provided IAsyncOperation
        /// object, so this event is useful when you dont know the number of bars they
        /// will have and also convenient if it's easier to determine what all the bars
        /// are when processing has started.  For example, if you do a bunch of setup
        /// processing in a thread, and then decide what bars need to be shown.  In this
        /// case, you may have never known of an approach to completion (ie no bars), 
        /// and then you decide that bars are needed.  Use this event for that.
        /// </summary>
        private void opInfo_ProgressAdded(object sender, ProgressAddedEventArgs e)
        {
            this.AddProgressBar(e.ProgressInfo, this.progressControls.Count);

            // Recentre only once the final bar is added and the dialog is still parked off screen.
            if (e.FinalProgress && this.Location == this.offScreen)
            {
                this.CenterToParent();
            }
        }

        /// <summary>
        /// This is the main driver for updating the progress bar in the dialog.  Each
        /// time the user provides progress, this dialogs window procedure will pick
        /// it up and use the given position number to update the progress bar.
        /// </summary>
        private void opInfo_ProgressUpdated(object sender, ProgressUpdatedEventArgs e)
        {
            IProgressControl pc = null;

            // An unknown id gets a new default bar instead of an update.
            if (this.progressControls.TryGetValue(e.Id, out pc))
            {
                pc = this.progressControls[e.Id];

                // A null status keeps the current text. The percentage is always applied.
                if (e.Status != null)
                {
                    pc.Status = e.Status;
                }
                
                pc.PercentageComplete = e.PercentageComplete;

            }
            else
            {
                ProgressInfo info = new ProgressInfo(e.Id);

                this.AddProgressBar(info, this.progressControls.Count);
            }

            // The first update after an empty start brings the dialog back from off screen.
            if (this.Location == this.offScreen)
            {
                this.CenterToParent();
            }
        }

        /// <summary>
        /// We let the user complete the status bars and we can bring ourselves to a complete
        /// by handling the Completed event of the operation.
        /// </summary>
        private void opInfo_Completed()
        {
            this.CompleteAndClose();
        }

        private void ProgressDialog_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Disconnect the operation, so showing the dialog again does not subscribe twice
            this.opInfo.ProgressAdded -= opInfo_ProgressAdded;
            this.opInfo.ProgressUpdated -= opInfo_ProgressUpdated;
            this.opInfo.Completed -= opInfo_Completed;

            // Notify who ever is listening
            closed.Set();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.CancelOperation();
        }

        private void ProgressDialog_Load(object sender, EventArgs e)
        {
            if (opInfo.ProgressInfo == null || opInfo.ProgressInfo.Count == 0)
            {
                this.Location = this.offScreen;
            }

            // A missing folder, no *.bmp file, or an image that fails to load turns the tip off.
            // That selects the short layout below.
            if (this.showTipOfTheDay)
            {
                // Show a random tip image; hide the tip area if none can be loaded
                bool success = true;

                if (System.IO.Directory.Exists(this.TOTD_PATH))
                {
                    string[] files = System.IO.Directory.GetFiles(this.TOTD_PATH, this.TOTD_WILDCARD_SEARCH);

                    if (files != null && files.Length > 0)
                    {
                        Random rand = new Random();
                        int randomIndex = rand.Next(files.Length);

                        try
                        {
                            this.tipOfTheDayPictureBox.Image = System.Drawing.Image.FromFile(files[randomIndex]);
                        }
                        catch
                        {
                            success = false;
                        }
                    }
                    else
                    {
                        success = false;
                    }
                }
                else
                {
                    success = false;
                }

                this.showTipOfTheDay = success;
            }

            // Without a tip the panel shrinks to 135 px and the bars sit 20 px from the top. With
            // a tip they sit 20 px below the picture.
            if (!this.showTipOfTheDay)
            {
                panel1.Controls.Remove(this.tipOfTheDayPictureBox);
                panel1.Height = DEFAULT_DIALOG_HEIGHT;

                pc0.Location = new Point(pc0.Location.X, DEFAULT_DIALOG_TOP_BUFFER);
                pc0.Anchor = AnchorStyles.Left | AnchorStyles.Top;

                marqueeControl0.Location = new Point(marqueeControl0.Location.X, DEFAULT_DIALOG_TOP_BUFFER);
                marqueeControl0.Anchor = AnchorStyles.Left | AnchorStyles.Top;
            }
            else
            {
                pc0.Location = new Point(pc0.Location.X, tipOfTheDayPictureBox.Location.Y + tipOfTheDayPictureBox.Height + DEFAULT_DIALOG_TOP_BUFFER);
                marqueeControl0.Location = new Point(marqueeControl0.Location.X, tipOfTheDayPictureBox.Location.Y + tipOfTheDayPictureBox.Height + DEFAULT_DIALOG_TOP_BUFFER);
            }

            this.Width = DEFAULT_DIALOG_WIDTH;
        }

        /// <summary>
        /// With promptOnClosing off, every close goes through. Otherwise a close during a
        /// cancelable Working operation first asks to cancel. Any close is refused unless the state
        /// is Closing or Canceled, so answering No, or a non-cancelable operation, keeps the dialog
        /// open.
        /// </summary>
        private void ProgressDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!this.promptOnClosing)
            {
                return;
            }

            if (this.state == ProcessState.Working && this.opInfo.Cancelable && this.state != ProcessState.Canceled)
            {
                this.CancelOperation();
            }

            if (this.state != ProcessState.Closing && this.state != ProcessState.Canceled)
            {
                e.Cancel = true;
            }
        }
        #endregion

        #region Public properties

        /// <summary>
        /// Signalled from FormClosed and reset on each ShowDialog call, so other threads can wait
        /// on it for the dialog to close.
        /// </summary>
        public System.Threading.ManualResetEvent ClosedEvent
        {
            get
            {
                return this.closed;
            }
        }

        public bool ShowTipOfTheDay
        {
            get
            {
                return this.showTipOfTheDay;
            }
            set
            {
                this.showTipOfTheDay = value;
            }
        }

        public bool Modal
        {
            get
            {
                return this.modal;
            }
            set
            {
                // A modal dialog hides its control and minimize boxes. A modeless one shows them.
                this.ControlBox = !value;
                this.MinimizeBox = !value;
                
                this.modal = value;
            }
        }

        public bool PromptOnClosing
        {
            get
            {
                return this.promptOnClosing;
            }
            set
            {
                this.promptOnClosing = value;
            }
        }
        #endregion
    }
}
