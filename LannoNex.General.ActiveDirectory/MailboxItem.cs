using System;

namespace LannoNex.General.ActiveDirectory
{
    /// <summary>
    /// A primary or archive mailbox found in the directory, keyed by its Exchange GUID.
    /// </summary>
    public class MailboxItem
    {
        Guid myGuid;
        String myDistinguishedName;

        // name, sid, userPrincipalName and recipientTypeDetails are taken as the callers pass them; nothing
        // reads them back.
        public MailboxItem(String name, Guid guid, String distinguishedName, String sid, String userPrincipalName, ulong recipientTypeDetails)
        {
            myGuid = guid;
            myDistinguishedName = distinguishedName;
        }

        public Guid Guid { get { return myGuid; } }

        public String DistinguishedName { get { return myDistinguishedName; } }
    }
}
