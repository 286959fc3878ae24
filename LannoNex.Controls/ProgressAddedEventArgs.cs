using System;

namespace LannoNex.Controls
{
    /// <summary>
    /// Used for communicating between threads for display of progress information
    /// on status bars throughout the application
    /// </summary>
    public class ProgressAddedEventArgs : EventArgs
    {
        private ProgressInfo info;
        /// <summary>
        /// Defaults to true, so the single-argument constructor always marks the update as the
        /// final one; pass false explicitly for intermediate updates.
        /// </summary>
        private bool finalProgress = true;

        /// <summary>
        /// create a new ProgressAddedEventArgs with the progress information
        /// </summary>
        /// <param name="info"></param>
        public ProgressAddedEventArgs(ProgressInfo info)
        {
            // No null check is made here, so ProgressInfo can return null to handlers.
            this.info = info;
        }

        /// <summary>
        /// create a new ProgressAddedEventArgs with the progress information, and
        /// the bool to indicate if this is the final progress. This final progress is used to know 
        /// when to attempt to accend to another threads message queueing by
        /// destorying our own redunduncy queues as well as releasing any locked data
        /// </summary>
        /// <param name="info"></param>
        /// <param name="finalProgress"></param>
        public ProgressAddedEventArgs(ProgressInfo info, bool finalProgress)
        {
            this.info = info;
            // Only this constructor can mark an update as not final.
            this.finalProgress = finalProgress;
        }

        /// <summary>
        /// progress information
        /// </summary>
        public ProgressInfo ProgressInfo
        {
            get
            {
                return info;
            }
        }

        /// <summary>
        /// indicates if this is the final piece of progress
        /// </summary>
        public bool FinalProgress
        {
            get
            {
                return finalProgress;
            }
        }


    }
}
