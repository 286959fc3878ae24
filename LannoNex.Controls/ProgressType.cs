namespace LannoNex.Controls
{
    /// <summary>
    /// Severity of a piece of progress detail.
    /// </summary>
    public enum ProgressType
    {
        Informational,
        Warning,
        Error,
        Fatal
    }
}
