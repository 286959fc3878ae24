namespace LannoNex.Controls
{
    /// <summary>
    /// Turns a provider's value into what a text cell shows.
    /// </summary>
    public interface ICellFormatProvider
    {
        object GetFormattedValue(object value);
    }
}
