/*
 * Describes one server service (name, version, numeric ID, mandatory flag) and round-trips it
 * through a four-field string ordered mandatory, ID, name, version. ID 0 marks an invalid service.
 */
using System;
using LannoNex.General;

namespace LannoNex.PCAS.ServerInterface
{
    [Serializable]
    public class ServiceInformation
    {
        public const UInt32 InvalidPCASServiceID = 0;

        public string Name;
        public string Version;
        public UInt32 ID;
        public bool Mandatory;

        public ServiceInformation(String name, string version, UInt32 id, bool mandatory)
        {
            Name = name;
            Version = version;
            ID = id;
            Mandatory = mandatory;
        }

        public ServiceInformation()
        { }

        /// <summary>
        /// Reads the fields by the positions ToString writes them in. Any parse failure, such as a
        /// first field that is not a boolean, returns false with an empty instance whose ID is 0,
        /// so ServiceIDIsValid reports it invalid.
        /// </summary>
        public static bool PCASFromString(String str, out ServiceInformation si)
        {
            try
            {
                // Fields are read in the order 2, 3, 1, 0 because the constructor takes name,
                // version, ID, mandatory.
                si = new ServiceInformation(StringOperations.GetBracketedStringWithIndex(str, 2, ';'),
                                            StringOperations.GetBracketedStringWithIndex(str, 3, ';'),
                                            System.Convert.ToUInt32(StringOperations.GetBracketedStringWithIndex(str, 1, ';')),
                                            System.Convert.ToBoolean(StringOperations.GetBracketedStringWithIndex(str, 0, ';')));
            }
            catch (Exception)
            {
                si = new ServiceInformation();
                return false;
            }
            return true;
        }

        #region ToString() Method
        public override string ToString()
        {
            String output = StringOperations.BracketString(Mandatory.ToString()) + ";" +
                            StringOperations.BracketString(ID.ToString()) + ";" +
                            StringOperations.BracketString(Name) + ";" +
                            StringOperations.BracketString(Version);
            return output;
        }
        #endregion

        public bool ServiceIDIsValid()
        {
            return ServiceIDIsValid(ID);
        }

        public static bool ServiceIDIsValid(uint id)
        {
            return id != InvalidPCASServiceID;
        }
    }
}
