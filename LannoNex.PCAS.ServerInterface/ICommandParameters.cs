/*
 * A command parameter object that runs itself for a command ID, returning a Result and an output
 * object.
 */
namespace LannoNex.PCAS.ServerInterface
{
    public interface ICommandParameters
    {
        Result Execute(uint commandID, out object results);
    }
}
