namespace LannoNex.Controls
{
    using System;
    using System.Collections.ObjectModel;

    /// <summary>
    /// The side of a background operation that a progress window sees: its progress items, the
    /// events raised on the UI thread, and the gate that holds the worker.
    /// </summary>
    public interface IAsyncOperation : ICancelable
    {
        event EventHandler<ProgressAddedEventArgs> ProgressAdded;
        event EventHandler<ProgressUpdatedEventArgs> ProgressUpdated;
        event NoArgsEventHandler Completed;

        ReadOnlyCollection<ProgressInfo> ProgressInfo { get; }

        string Title { get; }

        /// <summary>
        /// Opens the gate so the worker starts; called once the window is ready.
        /// </summary>
        void Set();

        /// <summary>
        /// Closes the gate; the worker waits at its next CheckHold.
        /// </summary>
        void Hold();

        void Release();
    }
}
