/*
 * Holds a server's address, port and the source it was found from, and converts it to and from a
 * two-field ';'-joined string of bracketed "Address=" and "Port=" pairs. The encoding carries no
 * source, so callers supply one when parsing. Source captions are converted separately by
 * StringFromLocationSource and LocationSourceFromString, which is how the registry manager stores
 * both together.
 */
using LannoNex.AdminServer.Common.Tokeniser;
using LannoNex.General;

namespace LannoNex.PCAS.ServerInterface
{
    public class ServerInfo
    {
        public enum ServerLocationSource
        { 
            ManuallyEntered,
            Registry,
            ActiveDirectoryServices,
            Unknown
        }

        public ServerInfo(string address, ushort port, ServerLocationSource locationSource)
        {
            myAddress = address;
            myPort = port;
            myLocationSource = locationSource;
        }

        /// <summary>
        /// Takes the value part of each key=value field by position and ignores the keys, so fields
        /// "Address=host" and "Port=8080" give host and 8080. A port that is not a number or lies
        /// outside 0 to 65535 throws from Convert.ToUInt16.
        /// </summary>
        public ServerInfo(string encoded, ServerLocationSource locationSource)
        {
            string addressAndPort = StringOperations.GetBracketedStringWithIndex(encoded, 0, ';');
            myAddress = StringOperations.StringKeyValuePair(addressAndPort).Value;
            myPort = System.Convert.ToUInt16(StringOperations.StringKeyValuePair(StringOperations.GetBracketedStringWithIndex(encoded, 1, ';')).Value);
            myLocationSource = locationSource;
        }

        /// <summary>
        /// The location source is left out, so two entries with the same address and port produce
        /// the same string; the registry manager's duplicate check depends on this.
        /// </summary>
        public override string ToString()
        {
            return StringOperations.BracketString("Address=" + myAddress) + ";" + StringOperations.BracketString("Port=" + myPort.ToString());
        }

        /// <summary>
        /// Gives, e.g., "host:8080".
        /// </summary>
        public string AddressAndPort()
        {
            return myAddress + ":" + myPort.ToString();
        }

        /// <summary>
        /// Compares exactly, case included, against the expanded captions; anything else, null
        /// included, gives Unknown.
        /// </summary>
        public static ServerLocationSource LocationSourceFromString(string locationSource)
        {
            if (locationSource == Expander.ExpandTokenisedString(TokenisedStrings.CAP_CONNECTION_MANUAL))
                return ServerLocationSource.ManuallyEntered;
            if (locationSource == Expander.ExpandTokenisedString(TokenisedStrings.CAP_CONNECTION_ADS))
                return ServerLocationSource.ActiveDirectoryServices;
            if (locationSource == Expander.ExpandTokenisedString(TokenisedStrings.CAP_CONNECTION_REGISTRY))
                return ServerLocationSource.Registry;
            return ServerLocationSource.Unknown;
        }

        /// <summary>
        /// Unknown, and any enum value not listed, maps to the unknown caption.
        /// </summary>
        public static string StringFromLocationSource(ServerLocationSource locationSource)
        {
            switch (locationSource)
            {
                case ServerLocationSource.ManuallyEntered:
                    return Expander.ExpandTokenisedString(TokenisedStrings.CAP_CONNECTION_MANUAL);
                case ServerLocationSource.ActiveDirectoryServices:
                    return Expander.ExpandTokenisedString(TokenisedStrings.CAP_CONNECTION_ADS);
                case ServerLocationSource.Registry:
                    return Expander.ExpandTokenisedString(TokenisedStrings.CAP_CONNECTION_REGISTRY);
                default:
                    return Expander.ExpandTokenisedString(TokenisedStrings.CAP_CONNECTION_UNKNOWN);
            }
        }

        public string Address
        {
            get { return myAddress; }
            set { myAddress = value; }
        }
        public ushort Port
        {
            get { return myPort; }
            set { myPort = value; }
        }
        /// <summary>
        /// Read-only, unlike Address and Port.
        /// </summary>
        public ServerLocationSource LocationSource
        {
            get { return myLocationSource; }
        }

        /// <summary>
        /// Parses a full encoded string and compares its address to the name exactly, case
        /// included; a malformed string throws rather than returning false.
        /// </summary>
        public static bool MachineNameMatches(string serverInfoString, string machineName)
        {
            ServerInfo si = new ServerInfo(serverInfoString, ServerLocationSource.Unknown);
            return (si.Address == machineName);
        }

        private string myAddress;
        private ushort myPort;
        private ServerLocationSource myLocationSource;
    }
}
