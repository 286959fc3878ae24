namespace LannoNex.Controls
{
    using System.Collections.Specialized;

    /// <summary>
    /// Keeps the recent strings of a HistoryComboBox.
    /// </summary>
    public interface IHistoryComboBoxProvider
    {
        /// <summary>
        /// The strings, newest first; HistoryComboBox edits this collection in place.
        /// </summary>
        StringCollection Strings { get; }

        /// <summary>
        /// Stores Strings after HistoryComboBox has changed them.
        /// </summary>
        void Save();
    }
}
