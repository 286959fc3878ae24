using System;

namespace LannoNex.Controls
{
    /// <summary>
    /// Carries one update of a progress item, with the values it had when the update was made.
    /// </summary>
    public class ProgressUpdatedEventArgs : EventArgs
    {
        private int id;
        private string status;
        private int percentageComplete;
        private ProgressInfoDetail detail;

        public ProgressUpdatedEventArgs(int id, string status, int percentageComplete, ProgressInfoDetail detail)
        {
            this.id = id;
            this.status = status;
            this.percentageComplete = percentageComplete;
            this.detail = detail;
        }

        /// <summary>
        /// id of the progress item that changed
        /// </summary>
        public int Id
        {
            get { return id; }
        }

        /// <summary>
        /// new status text; null keeps the current text
        /// </summary>
        public string Status
        {
            get { return status; }
        }

        public int PercentageComplete
        {
            get { return percentageComplete; }
        }

        /// <summary>
        /// optional detail; the report dialog appends its text to the report
        /// </summary>
        public ProgressInfoDetail Detail
        {
            get { return detail; }
        }
    }
}
