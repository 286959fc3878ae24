namespace LannoNex.PCAS.ServerInterface
{
    /* Result class derives from MarshalByRefObject like this to allow it
     * to marshal across boundaries with .NET Remoting
     * Assigning the same methods and properties as the normal interface
     * seems to cause problems so that definition is kept seperate.
     */
    public interface IResult
    {
        bool IsSuccessful { get; }
        bool Failed { get; }

        string GetErrorDescription();
        ulong GetEventNumber();
    }
}
