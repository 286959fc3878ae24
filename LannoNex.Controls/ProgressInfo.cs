using System;

namespace LannoNex.Controls
{
    /// <summary>
    /// A class containing all of the information that will be posted by background threads
    /// for display of progress on DUMobile dialogs and status bars.
    /// </summary>
    public class ProgressInfo
    {
        /// <summary>
        /// percentage complete
        /// </summary>
        protected int percentageComplete;

        /// <summary>
        /// any additional String detail to be displayed on the progress bar
        /// </summary>
        protected ProgressInfoDetail detail;

        /// <summary>
        /// defines the type of progress to display in the status bar
        /// </summary>
        protected ProgressStageType progressStageType;
        /// <summary>
        /// unique id of this progress
        /// </summary>
        protected int id = Int32.MaxValue;
        /// <summary>
        /// the status
        /// </summary>
        protected string status = String.Empty;

        /// <summary>
        /// number of status lines used
        /// </summary>
        protected int statusLineCount = 1;

        /// <summary>
        /// Leaves status empty, one status line, zero percent, and progressStageType at the enum's
        /// default value.
        /// </summary>
        internal ProgressInfo(int id)
        {
            this.id = id;
        }

        /// <summary>
        /// create a new progress info with the defualt status, max status lines, and inital percentage complete
        /// </summary>
        /// <param name="defaultStatus"></param>
        /// <param name="maxStatusLines">maximum available status lines 
        /// (1 in the case of indeterminate progress type, and status bar dialogs with only
        /// place for one line in the status area)
        ///</param>
        /// <param name="initialPercentageComplete"></param>
        internal ProgressInfo(int id, string defaultStatus, int maxStatusLines, int initialPercentageComplete, ProgressStageType progressStageType) : this(id)
        {
            // Only this constructor enforces the 1 to 3 range; the id-only constructor leaves
            // statusLineCount at its default of 1.
            if (maxStatusLines < 1 || maxStatusLines > 3)
            {
                throw new ArgumentException("status lines must be between 1 and 3");
            }
            // No null check is made, so a null defaultStatus replaces the String.Empty default and
            // Status can then return null.
            status = defaultStatus;
            // The percentage is not range-checked here or in the setter, so values below 0 or
            // above 100 pass through unchanged.
            percentageComplete = initialPercentageComplete;
            statusLineCount = maxStatusLines;
            this.progressStageType = progressStageType;
        }

        /// <summary>
        /// current status
        /// </summary>
        public string Status
        {
            get { return status; }
            internal set { status = value; }
        }

        /// <summary>
        /// how many lines of the dialog to fill up with this progress info
        /// </summary>
        public int StatusLineCount
        {
            get { return statusLineCount; }
        }

        /// <summary>
        /// percentage complete
        /// </summary>
        public int PercentageComplete
        {
            get
            {
                return percentageComplete;
            }
            internal set
            {
                percentageComplete = value;
            }
        }

        /// <summary>
        /// gets the type of progress to display in the dialog
        /// </summary>
        public ProgressType ProgressType
        {
            get
            {
                // With no detail attached the progress counts as informational, so callers never
                // need a null check to read the type.
                if (detail == null)
                {
                    return ProgressType.Informational;
                }

                // The severity lives on the detail, so replacing Detail changes ProgressType as
                // well.
                return detail.ProgressType;
            }
        }

        /// <summary>
        /// unique id that identifies this piece of progress
        /// </summary>
        public int Id
        {
            get { return id; }
        }

        /// <summary>
        /// Any additional detail (optional) not shown on the progress dialog
        /// or status bars.  This property is only used by the error log singleton
        /// to log detailed information about a possible issue
        /// </summary>
        public ProgressInfoDetail Detail
        {
            get
            {
                return detail;
            }
            internal set
            {
                // Setting null here makes ProgressType fall back to Informational.
                detail = value;
            }
        }

        /// <summary>
        /// gets the type of progress stage.
        /// Simple - uses MainStatusText and SimpleStatusText
        /// Complex - uses at least MainStatusText and ComplexStatusLine1Text and possibly,
        ///        ComplexStatusLine2Text and ComplexStatusLine3Text.
        /// </summary>
        public ProgressStageType ProgressStageType
        {
            get
            {
                return progressStageType;
            }
        }
    }
}
