using System;
using System.Collections.Generic;

namespace LannoNex.General.ActiveDirectory
{
    /// <summary>
    /// A user or group found in the directory. Two items are the same (== / !=) when their SIDs are the same,
    /// so copies of one object read under different distinguished names count once.
    /// </summary>
    public class ADItem
    {
        public enum ADType { User, Group, Any }

        String myName, myUserPrincipalName, myDomainName, mySID, myDistinguishedName;
        ADType myType;
        bool myIsWellKnown;

        // abpLink and groupDNList are taken as the callers pass them; nothing reads them back.
        public ADItem(String name, String userPrincipalName, String domainName, String sid, String abpLink, String distinguishedName, ADType type, List<string> groupDNList)
        {
            myName = name;
            myUserPrincipalName = userPrincipalName;
            myDomainName = domainName;
            mySID = sid;
            myDistinguishedName = distinguishedName;
            myType = type;
        }

        public String Name { get { return myName; } }

        public String UserPrincipalName { get { return myUserPrincipalName; } }

        public String DomainName { get { return myDomainName; } }

        public String SID { get { return mySID; } }

        public String DistinguishedName { get { return myDistinguishedName; } }

        public ADType Type { get { return myType; } }

        public bool IsWellKnown
        {
            get { return myIsWellKnown; }
            set { myIsWellKnown = value; }
        }

        // bound through the PDC of the item's domain, as ADCoreProvider.GetADItemFromDN does
        public String LDAPPath { get { return ADCoreProvider.GetFQLDAPPath(myDistinguishedName); } }

        public static bool operator ==(ADItem item1, ADItem item2)
        {
            if (ReferenceEquals(item1, item2))
                return true;

            if (ReferenceEquals(item1, null) || ReferenceEquals(item2, null))
                return false;

            return String.Equals(item1.mySID, item2.mySID, StringComparison.OrdinalIgnoreCase);
        }

        public static bool operator !=(ADItem item1, ADItem item2)
        {
            return !(item1 == item2);
        }

        public override bool Equals(object obj)
        {
            return this == obj as ADItem;
        }

        public override int GetHashCode()
        {
            return null == mySID ? 0 : mySID.ToUpperInvariant().GetHashCode();
        }
    }
}
