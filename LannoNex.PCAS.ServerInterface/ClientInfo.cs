/*
 * Describes one client connection as the server sees it: user, application, IP address,
 * server-assigned connection ID, machine name and connect time. It can be built from live values,
 * or parsed back from the six-field ';'-separated bracketed string that ToString produces, with
 * field positions fixed by ValueIndex. User names are lower-cased as they come in, so comparisons
 * on User ignore case.
 */
using System;
using System.Globalization;
using System.Net;
using LannoNex.General;

namespace LannoNex.PCAS.ServerInterface
{
    public class ClientInfo
    {
        public ClientInfo(string user, string applicationName, IPAddress address, uint serverUniqueConnectionID, string machineName)
        {
            // Local time at full precision. ToString writes it in the invariant general format,
            // which keeps only whole seconds, so a round trip through the string drops the
            // fraction.
            myConnectionDateTime = System.DateTime.Now;
            // A null user throws here. Lower-casing follows the current culture's rules.
            myUser = user.ToLower();
            myApplicationName = applicationName;
            myAddress = address;
            myServerUniqueConnectionID = serverUniqueConnectionID;
            myMachineName = machineName;
        }

        public ClientInfo(string src)
        {
            // Each field is read at its ValueIndex position; a malformed address, ID or date
            // throws from IPAddress.Parse, Convert.ToUInt32 or DateTime.Parse.
            myUser = StringOperations.GetBracketedStringWithIndex(src, Convert.ToInt32(ValueIndex.User), ';').ToLower();
            myApplicationName = StringOperations.GetBracketedStringWithIndex(src, Convert.ToInt32(ValueIndex.Application), ';');
            myAddress = IPAddress.Parse(StringOperations.GetBracketedStringWithIndex(src, Convert.ToInt32(ValueIndex.Address), ';'));
            myServerUniqueConnectionID = Convert.ToUInt32(StringOperations.GetBracketedStringWithIndex(src, Convert.ToInt32(ValueIndex.ServerUniqueConnectionID), ';'));
            myMachineName = StringOperations.GetBracketedStringWithIndex(src, Convert.ToInt32(ValueIndex.MachineName), ';');

            string connectionDateTimeString = StringOperations.GetBracketedStringWithIndex(src, Convert.ToInt32(ValueIndex.ConnectionDateTime), ';');
            // Parsed with the invariant culture to match the format ToString writes.
            myConnectionDateTime = Utility.DateTimeWithoutMS(System.DateTime.Parse(connectionDateTimeString, CultureInfo.InvariantCulture));
        }

        public bool IsALocalConnection()
        {
            return IPAddress.IsLoopback(myAddress);
        }

        /// <summary>
        /// The field order is user, address, application, ID, machine, time, matching ValueIndex so
        /// the string constructor can read it back.
        /// </summary>
        public string ToString()
        {
            return StringOperations.BracketString(myUser) + ";" + 
                   StringOperations.BracketString(myAddress.ToString()) + ";" + 
                   StringOperations.BracketString(myApplicationName) + ";" + 
                   StringOperations.BracketString(myServerUniqueConnectionID.ToString()) + ";" +
                   StringOperations.BracketString(myMachineName) + ";" +
                   StringOperations.BracketString(myConnectionDateTime.ToString(CultureInfo.InvariantCulture));
        }

        public IPAddress Address
        {
            get { return myAddress; }
        }

        public String MachineName
        {
            get { return myMachineName; }
        }

        public String ApplicationName
        {
            get { return myApplicationName; }
        }

        /// <summary>
        /// Both times are cut to whole seconds before subtracting: a connect at 10:00:00.900 and a
        /// now of 10:00:01.100 give 1 second, not 0.2.
        /// </summary>
        public TimeSpan ConnectionDuration
        {
            get
            {
                DateTime now = Utility.DateTimeWithoutMS(System.DateTime.Now.Ticks);
                DateTime when = Utility.DateTimeWithoutMS(myConnectionDateTime.Ticks);
                return new TimeSpan(now.Ticks - when.Ticks);
            }
        }

        public uint ServerConnectionID
        {
            get { return myServerUniqueConnectionID; }
        }

        public string User
        {
            get { return myUser.ToLower(); }
        }

        private string myUser;
        private string myMachineName;
        private string myApplicationName;
        private IPAddress myAddress;
        private uint myServerUniqueConnectionID;
        private DateTime myConnectionDateTime;

        /// <summary>
        /// Field positions in the serialised string; any change must be made in ToString too.
        /// </summary>
        private enum ValueIndex
        {
            User = 0,
            Address = 1,
            Application = 2,
            ServerUniqueConnectionID = 3,
            MachineName = 4,
            ConnectionDateTime = 5
        }
    }
}
