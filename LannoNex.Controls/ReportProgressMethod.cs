namespace LannoNex.Controls
{
    /// <summary>
    /// Async posts an update and returns at once; Sync waits until the handlers have run.
    /// </summary>
    public enum ReportProgressMethod
    {
        Sync,
        Async
    }
}
