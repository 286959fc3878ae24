/*
 * Tracks the progress of a background operation and delivers its events to the context of an
 * AsyncOperation. AsyncOperationInfo keeps progress items in a locked dictionary keyed by
 * interlocked ids, and raises ProgressAdded, ProgressUpdated and Completed through that context,
 * either blocking with Send or queuing with Post. Its ManualResetEvent is a pause gate: Hold
 * closes it, while Release, Set and Cancel open it, and workers wait in CheckHold while it is
 * closed. AsyncOperationProgressProvider forwards calls to a thread-static AsyncOperationInfo, so
 * each thread sees only the operation it assigned, and calls do nothing when none is assigned.
 */
namespace LannoNex.Controls
{
    using System;
    using System.Threading;
    using System.ComponentModel;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using LannoNex.Diagnostics;

    public class AsyncOperationInfo : IAsyncOperationProvider, IAsyncOperation, ICancelable, IDisposable
    {
        private AsyncOperation asyncOp;
        private string title;

        /// <summary>
        /// Progress items by id; worker and UI threads both reach it, so every access locks it.
        /// </summary>
        private Dictionary<int, ProgressInfo> progressInfo =
            new Dictionary<int, ProgressInfo>();

        /// <summary>
        /// Last id issued; Interlocked.Increment makes the first id 1 and keeps ids distinct across
        /// threads.
        /// </summary>
        private int curId;
        private bool canceled;
        /// <summary>
        /// Pause gate, created closed: CheckHold blocks until Set, Release or Cancel opens it.
        /// </summary>
        private ManualResetEvent hold = new ManualResetEvent(false);
        private bool canCancel = true;
        private object userState;
        /// <summary>
        /// Optional map from status text to displayed text, applied by GetProgressLabel.
        /// </summary>
        private Dictionary<string, string> progressLabelMappings;

        #region constructor
        /// <summary>
        /// Constructor for the AsyncOperationInfo object.
        /// </summary>
        public AsyncOperationInfo(string title, bool cancelable,
            AsyncOperation asyncOp, object userState)
        {
            // Title and operation are required; userState may be null.
            if (title == null) { throw new ArgumentNullException("title"); }
            if (asyncOp == null) { throw new ArgumentNullException("asyncOp"); }

            this.asyncOp = asyncOp;
            this.userState = userState;
            canCancel = cancelable;
            this.title = title;
        }
        #endregion

        #region events
        public event EventHandler<ProgressAddedEventArgs> ProgressAdded;
        public event EventHandler<ProgressUpdatedEventArgs> ProgressUpdated;
        public event NoArgsEventHandler Completed;
        #endregion

        #region public methods
        public ReadOnlyCollection<ProgressInfo> ProgressInfo
        {
            get
            {
                // Copies the values under the lock and returns the copy, so callers can enumerate
                // it while workers keep adding items.
                List<ProgressInfo> progressInfo = new List<ProgressInfo>();
                lock (this.progressInfo)
                {
                    progressInfo.AddRange(this.progressInfo.Values);
                }

                return progressInfo.AsReadOnly();
            }
        }

        public string Title
        {
            get { return title; }
            set { title = value; }
        }

        public object UserState
        {
            get { return userState; }
        }

        public void Set()
        {
            hold.Set();
        }

        public Dictionary<string, string> ProgressLabelMappings
        {
            set { progressLabelMappings = value; }
        }

        /// <summary>
        /// Adds a new progress item and raises ProgressAdded on the
        /// operation's synchronization context.
        /// </summary>
        /// <returns>the id of the new progress item</returns>
        public int AddProgress(string defaultStatus, int maxStatusLines,
            int initialPercentageComplete, bool final,
            ProgressStageType progressStageType)
        {
            // Percentages outside 0 to 100 are rejected before an id is taken.
            if (initialPercentageComplete < 0 || initialPercentageComplete > 100)
            {
                throw new System.ArgumentOutOfRangeException(
                    "Invalid initialPercentageComplete.  Must be between 0 and 100.");
            }

            int id = System.Threading.Interlocked.Increment(ref curId);
            ProgressInfo info = new ProgressInfo(id,
                GetProgressLabel(defaultStatus),
                maxStatusLines,
                initialPercentageComplete,
                progressStageType);

            // Workers and the UI thread reach the dictionary at the same time, so each access locks it.
            lock (progressInfo)
            {
                progressInfo.Add(id, info);
            }

            // post updates to the operation
            if (ProgressAdded != null && asyncOp != null)
            {
                // Send blocks the worker until the handler has run on the operation's context, so
                // listeners have the item before its id is returned and used in ReportProgress.
                asyncOp.SynchronizationContext.Send(new SendOrPostCallback(
                    delegate(object obj)
                    {
                            ProgressAdded(this,
                                new ProgressAddedEventArgs(info, final));
                    }), null);
            }

            return id;
        }

        /// <summary>
        /// Updates the progress item with the given id and raises ProgressUpdated.
        /// </summary>
        public void ReportProgress(int id, string status,
            int percentageComplete,
            ProgressInfoDetail detail,
            ReportProgressMethod progressMethod)
        {
            if (percentageComplete < 0 || percentageComplete > 100)
            {
                throw new System.ArgumentOutOfRangeException(
                    "Invalid initialPercentageComplete.  Must be between 0 and 100.");
            }

            ProgressInfo info;
            lock (progressInfo)
            {
                // An id this instance never issued raises ArgumentException.
                if (!progressInfo.ContainsKey(id))
                    throw new ArgumentException("id not found");

                info = progressInfo[id];
            }
            info.Status = GetProgressLabel(status);
            info.PercentageComplete = percentageComplete;
            info.Detail = detail;

            // The arguments capture status, percentage and detail now, so a queued Async delivery
            // carries the values of this report.
            ProgressUpdatedEventArgs args = new ProgressUpdatedEventArgs(
                info.Id, info.Status, info.PercentageComplete, info.Detail);

            if (ProgressUpdated != null)
            {
                // Async queues the event with Post and returns at once; any other method waits for
                // the handler through Send.
                if (progressMethod == ReportProgressMethod.Async)
                {
                    asyncOp.Post(
                        new SendOrPostCallback(delegate(object obj)
                                                   {
                                                           ProgressUpdated(this,
                                                               args);
                                                   }), null);
                }
                else
                {
                    asyncOp.SynchronizationContext.Send(new SendOrPostCallback(
                        delegate(object obj)
                        {
                                ProgressUpdated(this,
                                    args);
                        }), null);
                }
            }
        }

        /// <summary>
        /// Raises Completed on the operation's synchronization context.
        /// </summary>
        public void ProgressComplete()
        {
            if (Completed != null)
            {
                asyncOp.SynchronizationContext.Send(new SendOrPostCallback(
                    delegate(object obj)
                    {
                            Completed();
                    }), null);
            }
        }

        public void CheckHold()
        {
            // Returns at once when the gate is open; if it is still closed after 10 ms, waits with
            // no time limit until Set, Release or Cancel opens it.
            if (!hold.WaitOne(10, false))
            {
                hold.WaitOne();
            }
        }
        #endregion

        #region IAsyncOperation implementation
        public bool Cancelable
        {
            get { return canCancel; }
        }

        public bool Canceled
        {
            get { return canceled; }
        }

        public void Cancel()
        {
            // Opening the gate wakes a paused worker so it can see Canceled, so the flag is set first.
            canceled = true;

            hold.Set();
        }

        public void Hold()
        {
            // Closes the gate, so workers block at their next CheckHold.
            hold.Reset();
        }

        public void Release()
        {
            hold.Set();
        }

        public void Post(SendOrPostCallback callback, object arg)
        {
            asyncOp.Post(callback, arg);
        }

        public void Send(SendOrPostCallback callback, object arg)
        {
            asyncOp.SynchronizationContext.Send(callback, arg);
        }
        #endregion

        #region private methods
        private string GetProgressLabel(string status)
        {
            // Null statuses and statuses with no mapping pass through unchanged; with a mapping
            // from "A" to "B", status "A" is shown as "B".
            if (progressLabelMappings == null || status == null) { return status; }

            if (progressLabelMappings.ContainsKey(status))
            {
                return progressLabelMappings[status];
            }
            else
            {
                return status;
            }
        }
        #endregion

        #region IDisposable implementation
        protected void Dispose(bool disposing)
        {
            // The guard makes OperationCompleted run at most once, however often Dispose is
            // called.
            if (disposed)
            {
                return;
            }

            if (disposing && asyncOp != null)
            {
                asyncOp.OperationCompleted();
            }

            disposed = true;
        }

        private bool disposed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }

    public class AsyncOperationProgressProvider
    {
        #region constructor
        /// <summary>
        /// Constructs a new AsyncOperationProgressProvider.
        /// </summary>
        public AsyncOperationProgressProvider()
        {
        }
        #endregion

        #region public methods
        /// <summary>
        /// Adds a new progress item and returns the id to be used in all other
        /// progress-related calls.
        /// </summary>
        public int AddProgress(string status, int maxStatusLines,
            int percentageComplete, bool final,
            ProgressStageType progressStageType)
        {
            // With no operation on this thread, int.MinValue is returned as the id, and
            // ReportProgress ignores that id.
            if (opInfo == null) { return int.MinValue; }

            return opInfo.AddProgress(status, maxStatusLines,
                percentageComplete, final, progressStageType);
        }

        public void ReportProgress(int id, string status, int percentageComplete,
            ProgressInfoDetail detail, ReportProgressMethod progressMethod)
        {
            if (opInfo == null || id == int.MinValue) { return; }

            opInfo.ReportProgress(id, status, percentageComplete, detail,
                progressMethod);
        }

        public void CheckHold()
        {
            if (opInfo == null) { return; }

            opInfo.CheckHold();
        }
        #endregion

        #region properties
        /// <summary>
        /// Thread-static, so the property reads and writes a value per thread that every provider
        /// instance on that thread shares, not state held by each instance.
        /// </summary>
        [ThreadStatic]
        private static AsyncOperationInfo opInfo;
        public AsyncOperationInfo AsyncOperationInfo
        {
            get { return opInfo; }
            set { opInfo = value; }
        }

        public bool Canceled
        {
            get
            {
                // False when this thread has no operation assigned.
                if (opInfo == null) { return false; }

                return opInfo.Canceled;
            }
        }
        #endregion
    }
}
