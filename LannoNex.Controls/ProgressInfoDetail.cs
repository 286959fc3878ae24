namespace LannoNex.Controls
{
    /// <summary>
    /// Pairs a severity with log text; the text is not shown on progress displays, and both values
    /// are fixed once constructed.
    /// </summary>
    public class ProgressInfoDetail
    {
        private ProgressType progressType;
        private string detail;

        /// <summary>
        /// Neither argument is validated, so a null detail string is stored as given.
        /// </summary>
        public ProgressInfoDetail(string detail, ProgressType type)
        {
            progressType = type;
            this.detail = detail;
        }

        /// <summary>
        /// Any additional detail (optional) not shown on the progress dialog
        /// or status bars.  This property is only used by the error log singleton
        /// to log detailed information about a possible issue
        /// </summary>
        public string Detail
        {
            get
            {
                return detail;
            }
        }

        /// <summary>
        /// type of message to show to the user:
        /// informational, warning, error, fatal
        /// </summary>
        public ProgressType ProgressType
        {
            get
            {
                return progressType;
            }
        }
    }
}
