namespace LannoNex.Controls
{
    /// <summary>
    /// Something the user may be allowed to cancel.
    /// </summary>
    public interface ICancelable
    {
        /// <summary>
        /// True when a cancel is allowed; the dialogs show their Cancel button only then.
        /// </summary>
        bool Cancelable { get; }

        void Cancel();
    }
}
