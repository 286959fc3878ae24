namespace LannoNex.Controls
{
    using System;

    /// <summary>
    /// One column of an IListProvider. The arrange-columns dialog lists columns by ToString, so an
    /// implementation returns DisplayName there.
    /// </summary>
    public interface IListColumn : ICloneable
    {
        /// <summary>
        /// name passed to IListProvider.GetValue and Sort
        /// </summary>
        string Name { get; }

        /// <summary>
        /// header text
        /// </summary>
        string DisplayName { get; }

        bool Visible { get; set; }

        int DisplayIndex { get; set; }

        /// <summary>
        /// null until set; the grid then sizes the column from its header
        /// </summary>
        int? Width { get; set; }

        ListColumnType ColumnType { get; }

        /// <summary>
        /// image drawn in the header of an image column
        /// </summary>
        int ImageIndex { get; }
    }
}
