namespace LannoNex.Controls
{
    using System.Windows.Forms;

    /// <summary>
    /// The rows and columns behind a LannoNexDataGridView; the grid asks for each cell value.
    /// </summary>
    public interface IListProvider
    {
        /// <summary>
        /// Loads the rows. LoadItemsAsync calls it on a pool thread, with AsyncOperationInfo set.
        /// </summary>
        void Init();

        void Clear();

        int GetCount();

        object GetValue(int row, string columnName);

        ListProviderColumns GetCurrentColumns();

        ListProviderColumns GetDefaultColumns();

        void SetCurrentColumns(ListProviderColumns columns);

        void Sort(string columnName, SortOrder order);

        /// <summary>
        /// null while unsorted
        /// </summary>
        string SortedColumnName { get; }

        SortOrder SortedOrder { get; }

        /// <summary>
        /// Set for the time of a background load, so Init can see a cancel; null afterwards.
        /// </summary>
        AsyncOperationInfo AsyncOperationInfo { set; }
    }
}
