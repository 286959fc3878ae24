using System;
using System.DirectoryServices;

namespace LannoNex.General.ActiveDirectory
{
    /// <summary>
    /// An Exchange address list, read from its directory entry. Query is the list's LDAP filter
    /// (purportedSearch); ContainsADItem tells whether the object with a given SID falls in it.
    /// </summary>
    public class ADGALObject
    {
        String myQuery;

        public ADGALObject(String ldapPath)
        {
            using (DirectoryEntry de = new DirectoryEntry(ldapPath))
            {
                myQuery = de.Properties["purportedSearch"].Value as String;
            }
        }

        public String Query { get { return myQuery; } }

        public bool ContainsADItem(String sid)
        {
            System.DirectoryServices.ActiveDirectory.GlobalCatalog gc =
                System.DirectoryServices.ActiveDirectory.Forest.GetCurrentForest().FindGlobalCatalog();

            using (DirectorySearcher dsearch = gc.GetDirectorySearcher())
            {
                // the object is in the list when it matches both its SID and the list's own filter
                dsearch.Filter = "(&(objectSid=" + sid + ")" + myQuery + ")";

                return null != dsearch.FindOne();
            }
        }
    }
}
