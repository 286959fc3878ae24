/*
 * Command object for one session, exposing the address and port of its connection and a command
 * call that reports success as a bool.
 */
using System;

namespace LannoNex.PCAS.ServerInterface
{
    public interface ISessionCommandObject
    {
        bool DoServiceCommand(UInt32 commandID, object commandParameters, out object commandResults);
        string ConnectionAddress { get; }
        UInt16 ConnectionPort { get; }
    }
}
