/*
 * Shows the progress of an IAsyncOperation in a dialog and collects its detail text into a
 * read-only report that can be saved or printed once work stops. ShowDialog subscribes to the
 * operation's ProgressAdded, ProgressUpdated and Completed events, loads the first progress item,
 * sets the buttons for the working state and calls Set on the operation; FormClosed unsubscribes
 * again and signals ClosedEvent. The state field moves from Working to Canceled or Finished, and
 * it decides both whether the form may close and what the close button does. Modal must be chosen
 * before ShowDialog, because it picks between a blocking and a non-blocking show.
 */
using System;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;

using LannoNex.IO;

namespace LannoNex.Controls
{
    public partial class ProgressReportDialog : Form
    {
        #region Constants
        private const int MF_BYPOSITION = 0x400;
        #endregion

        #region Enums
        /// <summary>
        /// Working lasts from ShowDialog until the operation completes or the user confirms a
        /// cancel; while Working, FormClosing keeps the form open.
        /// </summary>
        internal enum ProcessState { Working, Canceled, Finished };
        #endregion

        #region DllImport
        [DllImport("User32")]
        private static extern int RemoveMenu(IntPtr hMenu, int nPosition, int wFlags);

        [DllImport("User32")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("User32")]
        private static extern int GetMenuItemCount(IntPtr hWnd);
        #endregion

        #region Events
        /// <summary>
        /// Raised with the folder of each report the user chooses to save, so callers can pass it
        /// back as the next default save path.
        /// </summary>
        public event EventHandler<SaveReportPathChangedEventArgs> SaveReportPathChanged;
        #endregion

        #region Members
        /// <summary>
        /// Set by ShowDialog; every handler and SetControlsState reads it, so none of them may run
        /// before ShowDialog.
        /// </summary>
        private IAsyncOperation opInfo;
        /// <summary>
        /// The one progress item this dialog follows; updates whose Id differs from its Id are
        /// ignored.
        /// </summary>
        private ProgressInfo progInfo;
        /// <summary>
        /// Reset when the dialog is shown and set in FormClosed, so code waiting on ClosedEvent
        /// resumes only after the form has closed.
        /// </summary>
        private System.Threading.ManualResetEvent closed = new System.Threading.ManualResetEvent(false);
        private ProcessState state;
        private bool modal = true;
        private CancelDialog cancelDialog;
        /// <summary>
        /// Holds the report text while printing; each PrintPage call continues reading where the
        /// previous page stopped.
        /// </summary>
        private StringReader myStringReader;
        /// <summary>
        /// Counts pages for the footer; PrintPage resets it to 1 after the last page so the next
        /// print starts again at 1.
        /// </summary>
        private int pageNumber = 1;
        private String printPageHeader;
        #endregion

        #region Constructor
        /// <summary>
        /// A null, empty or missing defaultSavePath makes the save dialog open in the user's
        /// Personal folder.
        /// </summary>
        public ProgressReportDialog(string defaultSavePath, string reportFilename, string saveReportTitle)
        {
            InitializeComponent();

            SetDefaultSavePath(defaultSavePath);

            this.saveTextReportDialog.FileName = reportFilename;
            this.saveTextReportDialog.Title = saveReportTitle;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Adds an overload next to Form.ShowDialog that takes the operation to follow; a null
        /// operation throws ArgumentNullException before anything is hooked up.
        /// </summary>
        public void ShowDialog(IWin32Window owner, IAsyncOperation opInfo)
        {
            if (opInfo == null)
            {
                throw new ArgumentNullException("opInfo");
            }

            // Hook up notifications
            this.opInfo = opInfo;
            this.opInfo.ProgressAdded += new EventHandler<ProgressAddedEventArgs>(opInfo_ProgressAdded);
            this.opInfo.ProgressUpdated += new EventHandler<ProgressUpdatedEventArgs>(opInfo_ProgressUpdated);
            this.opInfo.Completed += new NoArgsEventHandler(opInfo_Completed);

            // Set our title from the ProcessInfo
            this.Text = this.opInfo.Title;

            // A dialog shown again starts a new run: working, with no progress item loaded yet
            state = ProcessState.Working;
            // Clearing progInfo lets LoadProgressInfo accept the first item of this run, because
            // it ignores any item while one is already loaded.
            this.progInfo = null;

            // Load the initial progress information
            if ((this.opInfo.ProgressInfo != null) && (this.opInfo.ProgressInfo.Count > 0))
            {
                LoadProgressInfo(this.opInfo.ProgressInfo[0]);
            }

            // Get ready to show the dialog
            this.closed.Reset();

            // The operation's Set is called before base.ShowDialog, because ShowDialog does not
            // return until the form closes; the non-modal path calls it after Show, once the form
            // is on screen.
            if (modal)
            {
                SetControlsState(true);

                this.opInfo.Set();

                base.ShowDialog(owner);
            }
            else
            {
                ShowIcon = true;
                ShowInTaskbar = true;
                DisableCloseBox();
                SetControlsState(true);
                Show(owner);
                this.opInfo.Set();
            }
        }

        /// <summary>
        /// Raises SaveReportPathChanged only when a handler is attached.
        /// </summary>
        protected virtual void OnSaveReportPathChanged(SaveReportPathChangedEventArgs args)
        {
            if (SaveReportPathChanged != null)
            {
                SaveReportPathChanged(this, args);
            }
        }

        private void SetDefaultSavePath(string defaultSavePath)
        {
            // Both checks are needed: an empty path fails the first, and a path to a folder that
            // no longer exists fails the second.
            if (!String.IsNullOrEmpty(defaultSavePath) && Directory.Exists(defaultSavePath))
            {
                this.saveTextReportDialog.InitialDirectory = defaultSavePath;
            }
            else
            {
                this.saveTextReportDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
        }

        private void DisableCloseBox()
        {
        }

        /// <summary>
        /// Only the first item passed in is used; later ProgressAdded items are dropped until
        /// ShowDialog clears progInfo again.
        /// </summary>
        private void LoadProgressInfo(ProgressInfo info)
        {
            const string methodName = "ProgressReportDialog.LoadProgressInfo";
            Diagnostics.Logger.MethodStart(methodName);

            if (this.progInfo == null)
            {
                this.progInfo = info;

                this.progressControl1.SetStatusLineCount(this.progInfo.StatusLineCount);
                this.progressControl1.Status = this.progInfo.Status;
                this.progressControl1.PercentageComplete = this.progInfo.PercentageComplete;
                this.Invalidate();
            }

            Diagnostics.Logger.MethodEnd(methodName);
        }

        /// <summary>
        /// Asks the user to confirm, and cancels only if the answer is Yes and the state is still
        /// Working. Hold comes first and Release is in finally, so the operation's Hold is always
        /// paired with Release, even if the confirmation dialog throws.
        /// </summary>
        private void CancelOperation()
        {
            const string methodName = "ProgressReportDialog.CancelOperation";
            Diagnostics.Logger.MethodStart(methodName);

            CancelDialog shown = null;
            try
            {
                // Block completion notification until we inform the user
                this.opInfo.Hold();

                cancelDialog = shown = new CancelDialog();
                if (DialogResult.Yes == cancelDialog.ShowDialog(this))
                {
                    this.Cursor = Cursors.WaitCursor;
                    // Lets the wait cursor show before the possibly slow Cancel call.
                    Application.DoEvents();

                    cancelDialog = null;

                    // The state is checked again after the prompt, since it may have left Working
                    // while the user was deciding.
                    if (state == ProcessState.Working)
                    {
                        // Cancel the operation
                        this.opInfo.Cancel();

                        // Close every thing down
                        this.closeButton.Enabled = false;

                        // Canceled tells FormClosing that the close may go ahead; the close button
                        // stays disabled until CompleteOperation enables it again.
                        state = ProcessState.Canceled;
                    }
                }
            }
            finally
            {
                this.Cursor = Cursors.Default;
                if (shown != null)
                {
                    shown.Dispose();
                }

                // Release the completion thread
                this.opInfo.Release();

                Diagnostics.Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Called through the Completed event; moving to Finished lets the form close and enables
        /// save, print and close.
        /// </summary>
        private void CompleteOperation()
        {
            const string methodName = "ProgressReportDialog.CompleteOperation";
            Diagnostics.Logger.MethodStart(methodName);

            state = ProcessState.Finished;

            SetControlsState(false);

            Diagnostics.Logger.MethodEnd(methodName);
        }

        /// <summary>
        /// working is true while the operation runs. Save and print are enabled only when not
        /// working. A cancelable operation keeps the close button labeled Cancel while working, and
        /// gets Close afterwards; otherwise the button is simply disabled until the work ends.
        /// </summary>
        private void SetControlsState(bool working)
        {
            // Deal with the convenience buttons
            this.printButton.Enabled = !working;
            this.saveButton.Enabled = !working;

            // Deal with the close/cancel button...
            if (this.opInfo.Cancelable)
            {
                this.closeButton.Text = working ? Properties.Resources.STR_CANCEL_BUTTON_TEXT : Properties.Resources.STR_CLOSE_BUTTON_TEXT;

                // Disable for cancel
                if (!working)
                {
                    // The button is only enabled here, never disabled, so a cancelable operation's
                    // button stays usable as Cancel during work and becomes usable again after a
                    // cancel.
                    this.closeButton.Enabled = true;
                }
            }
            else
            {
                // Enabled for close
                this.closeButton.Enabled = !working;
            }
        }

        /// <summary>
        /// The save dialog's own overwrite prompt is off; saveTextReportDialog_FileOk asks instead,
        /// with No as the default. FileMode.Create truncates an existing file, and the text is
        /// written as UTF-16 (Encoding.Unicode).
        /// </summary>
        private void SaveTextReport()
        {
            const string methodName = "ProgressReportDialog.SaveTextReport";
            Diagnostics.Logger.MethodStart(methodName);

            Cursor old = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;

            string fileName = null;
            try
            {
                // Show the save dialog
                if (DialogResult.OK == this.saveTextReportDialog.ShowDialog(this))
                {
                    fileName = this.saveTextReportDialog.FileName;
                    // The folder of the chosen file, so "C:\Reports\copy.txt" gives "C:\Reports".
                    string folderPath = Path.GetDirectoryName(fileName);
                    // The folder is reported before the file is written, so listeners hear of it
                    // even if the write then fails.
                    OnSaveReportPathChanged(new SaveReportPathChangedEventArgs(folderPath));

                    // Save to file
                    using (FileStream fs = new FileStream(fileName, FileMode.Create))
                    {
                        using (StreamWriter output = new StreamWriter(fs, Encoding.Unicode))
                        {
                            output.Write(this.reportTextBox.Text);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                string errMsg = String.Format("{0}: Error saving file {1}\r\n\t{2}",
                    methodName,
                    fileName,
                    e.Message);
                Diagnostics.Logger.Write(errMsg, System.Diagnostics.TraceLevel.Error);

                MessageBox.Show(this,
                    Properties.Resources.STR_UNABLE_TO_SAVE_REPORT_MSG,
                    Properties.Resources.STR_UNABLE_TO_SAVE_REPORT_CAPTION,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);

                // Delete any partial file saved
                if (FileUtilities.FileExists(fileName))
                {
                    // The chosen file is removed after a failed write so a half-written report is
                    // not left behind.
                    FileUtilities.DeleteFile(fileName);
                }
            }
            finally
            {
                Cursor.Current = old;

                Diagnostics.Logger.MethodEnd(methodName);
            }

        }

        /// <summary>
        /// A new StringReader is made on each call, so every print starts at the top of the report;
        /// Print raises PrintPage once for each page.
        /// </summary>
        private void PrintTextReport()
        {
            const string methodName = "ProgressReportDialog.PrintTextReport";
            Diagnostics.Logger.MethodStart(methodName);

            this.printDialog1.Document = this.printDocument1;
            myStringReader = new StringReader(this.reportTextBox.Text);

            // Show the dialog and report on the answer
            if (this.printDialog1.ShowDialog() == DialogResult.OK)
            {
                this.printDocument1.Print();
            }

            Diagnostics.Logger.MethodEnd(methodName);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Must be set before ShowDialog; false shows the form non-modally with an icon and a
        /// taskbar button.
        /// </summary>
        public bool Modal
        {
            get
            {
                return modal;
            }
            set
            {
                modal = value;
            }
        }

        public System.Threading.ManualResetEvent ClosedEvent
        {
            get
            {
                return closed;
            }
        }

        /// <summary>
        /// Null or empty values are ignored, which keeps the file name given to the constructor.
        /// </summary>
        public string DefaultReportName
        {
            set
            {
                if (!String.IsNullOrEmpty(value))
                {
                    this.saveTextReportDialog.FileName = value;
                }
            }
        }
        /// <summary>
        /// If PrintPageHeader is not set,  Default text will be printed in the header
        /// </summary>
        public string PrintPageHeader
        {
            // Only null brings the default resource header; an empty string prints an empty
            // header.
            get
            { return printPageHeader; }
            set
            { printPageHeader = value; }
        }
        #endregion

        #region Operation event handlers
        private void opInfo_ProgressAdded(object sender, ProgressAddedEventArgs e)
        {
            LoadProgressInfo(e.ProgressInfo);
        }

        /// <summary>
        /// Detail updates add text to the report. Any other update changes the progress bar, and
        /// the status line as well when Status is not null.
        /// </summary>
        private void opInfo_ProgressUpdated(object sender, ProgressUpdatedEventArgs e)
        {
            if (e.Id == this.progInfo.Id)
            {
                if (e.Detail != null)
                {
                    this.reportTextBox.AppendText(e.Detail.Detail);
                }
                else
                {
                    if (e.Status != null)
                    {
                        this.progressControl1.Status = e.Status;                        
                    }
                    this.progressControl1.PercentageComplete = e.PercentageComplete;
                }
            }
        }

        private void opInfo_Completed()
        {
            CompleteOperation();
        }
        #endregion

        #region Handle dialog events
        /// <summary>
        /// While Working, a cancelable operation closes only if the user confirms a cancel, and a
        /// non-cancelable one cannot be closed at all. Finished or Canceled states close without a
        /// prompt.
        /// </summary>
        private void ProgressReportDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (state == ProcessState.Working)
            {
                // If operation is 'cancelable' - handle accordingly
                if (this.opInfo.Cancelable)
                {
                    CancelOperation();

                    // Test if we canceled the operation - no need to prevent closing - otherwise... we should close
                    if (state != ProcessState.Canceled)
                    {
                        // Didn't actually cancel - so don't close the window
                        e.Cancel = true;
                    }
                }
                else
                {
                    // Operation not cancelable - so we won't leave here 'til we're told to close
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Unsubscribing stops a later run of the same operation from updating a closed form.
        /// </summary>
        private void ProgressReportDialog_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Disconnect the operation
            this.opInfo.ProgressUpdated -= new EventHandler<ProgressUpdatedEventArgs>(opInfo_ProgressUpdated);
            this.opInfo.ProgressAdded -= new EventHandler<ProgressAddedEventArgs>(opInfo_ProgressAdded);
            this.opInfo.Completed -= new NoArgsEventHandler(opInfo_Completed);

            // Let the completion know the dialog is closed
            this.closed.Set();
        }
        #endregion

        #region Handle button events
        /// <summary>
        /// While Working and cancelable the button cancels without closing; while Working and not
        /// cancelable it does nothing. Once the state has left Working it closes the form.
        /// </summary>
        private void closeButton_Click(object sender, EventArgs e)
        {
            // If operation cancel-able, then changing window mode to cancel
            if (state == ProcessState.Working && opInfo.Cancelable)
            {
                CancelOperation();
            }
            else if (state != ProcessState.Working)
            {
                // Operation already completed - so we can close
                this.Close();
            }
        }

        private void saveButton_Click(object sender, EventArgs e)
        {
            SaveTextReport();
        }

        private void printButton_Click(object sender, EventArgs e)
        {
            PrintTextReport();
        }

        /// <summary>
        /// Runs when the user accepts a name in the save dialog; setting e.Cancel keeps the save
        /// dialog open so another name can be chosen.
        /// </summary>
        private void saveTextReportDialog_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
        {
            const string methodName = "ProgressReportDialog::saveTextReportDialog_FileOk";
            try
            {
                SaveFileDialog dialog = sender as SaveFileDialog;
                if (dialog != null)
                {
                    if (File.Exists(dialog.FileName))
                    {
                        DialogResult ret = MessageBox.Show(String.Format(Properties.Resources.STR_FILE_EXISTS_ERR_FORMAT, dialog.FileName),
                            Properties.Resources.STR_FILE_EXISTS_CAPTION,
                            MessageBoxButtons.YesNo,
                            MessageBoxIcon.Exclamation,
                            MessageBoxDefaultButton.Button2);
                        // Only an explicit No keeps the dialog open; Yes lets the save overwrite
                        // the file.
                        if (ret == DialogResult.No)
                        {
                            e.Cancel = true;
                        }
                    }
                }     
            }
            catch (Exception ex)
            {
                // An exception here, such as File.Exists failing on the name, is logged and the
                // name is rejected.
                Diagnostics.Logger.Write(String.Format("{0} - {1}", methodName, ex.Message));
                MessageBox.Show(Properties.Resources.STR_INVALID_FILE_NAME_MSG, Properties.Resources.STR_INVALID_FILE_NAME_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                e.Cancel = true;
            }
        }
        #endregion

        #region printDocument1.PrintPage

        /// <summary>
        /// The page area is found by splitting the unused page space evenly: a page 850 wide with
        /// margin bounds 650 wide gives marginWidth 100, so left is 100 and right is 750. The
        /// header is centered in the band above top and the footer in the band below bottom, both
        /// in the report box's font.
        /// </summary>
        private void printDocument1_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e)
        {
            String line = null;
            Font printFont = this.reportTextBox.Font;
            SolidBrush myBrush = new SolidBrush(Color.Black);
            float lineHeight = printFont.GetHeight(e.Graphics);
            int marginHeight;
            int marginWidth;
            int left;
            int right;
            int top;
            int bottom;
            float y;
            float headingHeight;
            float footingHeight;
            RectangleF rect;
            RectangleF footingRect;
            StringFormat strFormat;
            SizeF lineSize;
            {
                marginWidth = (e.PageBounds.Width - e.MarginBounds.Width) / 2;
                marginHeight = (e.PageBounds.Height - e.MarginBounds.Height) / 2;
                left = e.PageBounds.Left + marginWidth;
                right = e.PageBounds.Right - marginWidth;
                top = e.PageBounds.Top + marginHeight;
                bottom = e.PageBounds.Bottom - marginHeight;
                y = top;
                headingHeight = marginHeight;
                footingHeight = marginHeight;
                rect = new RectangleF(
                    new PointF(left, e.PageBounds.Top),
                    new SizeF((right - left), headingHeight)
                    );
                footingRect = new RectangleF(
                    new PointF(left, bottom),
                    new SizeF((right - left), footingHeight)
                    );
                strFormat = new StringFormat();
                strFormat.Alignment = StringAlignment.Center;
                strFormat.LineAlignment = StringAlignment.Center;
                e.Graphics.DrawString(printPageHeader == null ? Properties.Resources.STR_PROGRESS_REPORT_PAGE_HEADER : printPageHeader, printFont, myBrush, rect, strFormat);
                e.Graphics.DrawString(String.Format(Properties.Resources.STR_PROGRESS_REPORT_PAGE_FOOTER_FMT, pageNumber), printFont, myBrush, footingRect, strFormat);

                // Only carry on placing lines while another one still fits above the bottom border
                while (y + lineHeight <= bottom && (line = myStringReader.ReadLine()) != null)
                {
                    // A blank line is measured as sample text so that it still moves y down by one
                    // line height.
                    if (line.Length > 0)
                    { lineSize = e.Graphics.MeasureString(line, printFont, right - left); }
                    else
                    { lineSize = e.Graphics.MeasureString("test string", printFont, right - left); }
                    // Each line is drawn wrapped to the width between the margins, so a long line
                    // may take several rows and lineSize.Height grows to match.
                    e.Graphics.DrawString(line, printFont, myBrush, new RectangleF(new PointF(left, y), lineSize));
                    y += lineSize.Height;
                }

                // Should we request some more pages
                if (line != null)
                {
                    e.HasMorePages = true;
                    ++pageNumber;
                }
                else
                {
                    e.HasMorePages = false;
                    pageNumber = 1;
                }

                // Dispose of resources
                myBrush.Dispose();
            }
        }
        #endregion
    }
}
