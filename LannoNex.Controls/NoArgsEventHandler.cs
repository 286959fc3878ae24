namespace LannoNex.Controls
{
    /// <summary>
    /// Handler for events that carry no arguments, such as IAsyncOperation.Completed.
    /// </summary>
    public delegate void NoArgsEventHandler();
}
