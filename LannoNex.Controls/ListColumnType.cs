namespace LannoNex.Controls
{
    /// <summary>
    /// Text columns show the formatted value; image columns show the ColumnImageList entry whose
    /// index is the value.
    /// </summary>
    public enum ListColumnType
    {
        Text,
        Image
    }
}
