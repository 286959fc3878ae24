/*
 * Internal view of whether refusals changed, with a message to show about it.
 */
namespace LannoNex.PCAS.ServerInterface
{
    internal interface IRefusalsDelta
    {
        string Message { get; }
        bool HasChanged { get; }
    }
}
