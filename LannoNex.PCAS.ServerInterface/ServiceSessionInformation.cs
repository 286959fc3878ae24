/*
 * Value type pairing a service ID with the session handle the server issued for it, plus the
 * command object type. 0xFFFFFFFF marks a handle that is not open, while for service IDs 0 marks
 * invalid.
 */
using System;
using LannoNex.General;

namespace LannoNex.PCAS.ServerInterface
{
    [Serializable]
    public struct ServiceSessionInformation
    {
        public const uint InvalidPCASSessionHandle = 0xFFFFFFFF;
        public uint ID;
        public uint SessionHandle;
        private CommandObjectType myCommandType;

        public ServiceSessionInformation(uint id, uint sessionHandle, CommandObjectType commandType)
        {
            ID = id;
            SessionHandle = sessionHandle;
            myCommandType = commandType;
        }

        /// <summary>
        /// Both checks must pass. A default instance has handle 0, which counts as a valid handle,
        /// but ID 0, so it is not open.
        /// </summary>
        public bool SessionIsOpen()
        {
            return SessionHandleIsValid() && ServiceInformation.ServiceIDIsValid(ID);
        }

        public bool SessionHandleIsValid()
        {
            return SessionHandleIsValid(SessionHandle);
        }

        public static bool SessionHandleIsValid(uint handle)
        {
            return handle != InvalidPCASSessionHandle;
        }

        public CommandObjectType CommandType
        {
            get { return myCommandType; }
        }

        /// <summary>
        /// Writes only ID and handle; the command type is not part of the string.
        /// </summary>
        public override string ToString()
        {
            return StringOperations.BracketString(ID.ToString()) + ";" + StringOperations.BracketString(SessionHandle.ToString());
        }
    }

}
