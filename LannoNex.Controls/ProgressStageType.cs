namespace LannoNex.Controls
{
    /// <summary>
    /// How a progress item is shown: a bar filled to its percentage, or a marquee bar when the
    /// amount of work is not known.
    /// </summary>
    public enum ProgressStageType
    {
        Percentage,
        Marquee
    }
}
