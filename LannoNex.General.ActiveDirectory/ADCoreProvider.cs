/*
 * Searches Active Directory through the current forest's global catalog for users, groups,
 * mailboxes, address book policies and hosted organisations, and turns the raw directory entries
 * into ADItem, MailboxItem and ABPInfo objects. Search methods build LDAP filters, escaping user
 * text but keeping wildcards, and fetch results in pages of 100. An UpdateProgress callback can
 * stop a search early, in which case the partial list is returned. SIDs move between binary bytes,
 * "S-1-..." strings and backslash-hex filter text through the advapi32 imports, so a lookup by SID
 * becomes an objectSid search. Built items are stored in ADCache under their DN or SID string, and
 * the policy list is stored under a fixed key, so repeated lookups skip the directory. ADDomain
 * holds the domain names listed from the forest.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Text;

using System.DirectoryServices;

using System.Security.Principal;

using System.Runtime.InteropServices;

namespace LannoNex.General.ActiveDirectory
{
    public class ADCoreProvider
    {
        /// <summary>
        /// Takes a pointer to a binary SID in unmanaged memory, so every caller follows the same
        /// order: AllocHGlobal, copy the bytes in, convert, then FreeHGlobal. The text form comes
        /// back through the ref string, and no caller checks the return value.
        /// </summary>
        [DllImport("advapi32", CharSet = CharSet.Auto)]
        public static extern Boolean ConvertSidToStringSid(
             IntPtr pSID,
            [In, Out, MarshalAs(UnmanagedType.LPTStr)] ref String pStringSid);

        /// <summary>
        /// Parses an "S-1-..." string into a binary SID that Windows allocates and returns through
        /// ptrSid. GetADItemFromSID measures it with GetLengthSid and copies it into a managed
        /// array.
        /// </summary>
        [DllImport("advapi32", CharSet = CharSet.Auto)]
        public static extern bool ConvertStringSidToSid(string StringSid, out IntPtr ptrSid);

        /// <summary>
        /// Gives the byte length of a binary SID, so GetADItemFromSID knows how many bytes to copy
        /// out of unmanaged memory.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
        static extern int GetLengthSid(IntPtr pSID);


        /// <summary>
        /// Turns typed search text into a wildcard pattern. "" becomes "*", so everything matches.
        /// Text that already holds * or ? is kept as typed. Anything else is wrapped, so "smith"
        /// becomes "*smith*". Only the empty string maps to "*".
        /// </summary>
        public static string GetWildFilter(string originalFilter)
        {
            if (originalFilter == String.Empty)
                return "*";
            else if (originalFilter.Contains("*") || originalFilter.Contains("?"))
                return originalFilter;
            else
                return "*" + originalFilter + "*";
        }

        #region Domain Interaction
        private static List<System.DirectoryServices.ActiveDirectory.Domain> GetDomains()
        {
            List<System.DirectoryServices.ActiveDirectory.Domain> domainList = new List<System.DirectoryServices.ActiveDirectory.Domain>();

            // Forest.GetCurrentForest asks the directory on every call, and it throws when the
            // machine is not in a forest.
            foreach (System.DirectoryServices.ActiveDirectory.Domain domain in System.DirectoryServices.ActiveDirectory.Forest.GetCurrentForest().Domains)
            {
                domainList.Add(domain);
            }

            return domainList;
        }
        #endregion

        public static ADItem ADItemForCurrentUser(out string error)
        {
            // GetCurrent returns the identity of the thread's token, so under impersonation this
            // is the impersonated user rather than the process account.
            WindowsIdentity identity = WindowsIdentity.GetCurrent();

            SecurityIdentifier sid = identity.User;

            string s = sid.ToString();

            // The lookup goes through the SID path, so the result may come from ADCache, and error
            // reports any search failure.
            return GetADItemFromSID(s, out error);
        }

        #region Forest Stuff
        /// <summary>
        /// Nothing is stored: each read queries the current forest again.
        /// </summary>
        internal static string ForestName
        {
            get
            {
                return System.DirectoryServices.ActiveDirectory.Forest.GetCurrentForest().Name;
            }
        }

        /// <summary>
        /// gets the FQDN for a Domain with an input of the Friendly name
        /// </summary>
        /// <param name="friendlyName">friendly name of a domain, eg corp01</param>
        /// <returns> FQDN of domain, eg corp01.domain.example</returns>
        private static string GetDomainFullName(string friendlyName)
        {
            // The context names a domain by its short name. Domain.GetDomain then resolves it
            // against a domain controller and returns the DNS name, and it throws when no such
            // domain can be found.
            System.DirectoryServices.ActiveDirectory.DirectoryContext context = new System.DirectoryServices.ActiveDirectory.DirectoryContext(System.DirectoryServices.ActiveDirectory.DirectoryContextType.Domain, friendlyName);

            System.DirectoryServices.ActiveDirectory.Domain domain = System.DirectoryServices.ActiveDirectory.Domain.GetDomain(context);

            return domain.Name;
        }

        public static string GetDomainNameForADItem(ADItem item)
        {
            // With a DN, the domain comes from its DC= parts as a plain string operation, with no
            // directory call. Without one, the item is found by SID in the global catalog. Any
            // exception on either path gives String.Empty.
            try
            {
                if (String.IsNullOrEmpty(item.DistinguishedName))
                {
                    System.DirectoryServices.ActiveDirectory.Forest forest =
                        System.DirectoryServices.ActiveDirectory.Forest.GetCurrentForest();

                    System.DirectoryServices.ActiveDirectory.GlobalCatalog gc = forest.FindGlobalCatalog();

                    using (DirectorySearcher dsearch = gc.GetDirectorySearcher())
                    {
                        dsearch.PageSize = 100;
                        dsearch.SearchScope = SearchScope.Subtree;
                        // item.SID is put into the filter as it stands, in string form, not
                        // converted to the escaped bytes that GetADItemFromSID uses.
                        dsearch.Filter = String.Format("(&(objectSid={0}))", item.SID);

                        using (System.DirectoryServices.SearchResultCollection results = dsearch.FindAll())
                        {
                            foreach (System.DirectoryServices.SearchResult result in results)
                            {
                                using (System.DirectoryServices.DirectoryEntry directoryEntry = result.GetDirectoryEntry())
                                {
                                    // Only the first result counts. Its Path is a full ADsPath
                                    // with a scheme and server prefix, but getDomainStrFromDN
                                    // reads only the ",DC=" segments, so that prefix is ignored.
                                    return getDomainStrFromDN(directoryEntry.Path);
                                }
                            }
                        }

                    }

                    // A SID that matches nothing gives the same empty string as a failure.
                    return String.Empty;
                }
                else
                    return getDomainStrFromDN(item.DistinguishedName);
            }
            catch (Exception)
            {
            }

            return String.Empty;
        }
        #endregion

        #region Search Functions
        /// <summary>
        /// Called after each processed search result with the number of items collected so far.
        /// Returning false stops the search, and the caller gets the partial list.
        /// </summary>
        public delegate bool UpdateProgress(int totalSoFar);

        /// <summary>
        /// Searches the whole forest through a global catalog. usersWanted picks the user class,
        /// adding the group class when groupsWanted is also set. When usersWanted is false, only
        /// groups are searched, whatever groupsWanted says. With useFilterAsIs, the caller's filter
        /// replaces everything, including the class and computer restrictions.
        /// </summary>
        public static List<ADItem> GetUsersAndOrGroupsInDomain(bool usersWanted, bool groupsWanted, string filter, bool useFilterAsIs, UpdateProgress updateTotalOrNULL, bool convertDuplicateGroupsToWellknownSID, out string error)
        {
            List<ADItem> matchedADItems = new List<ADItem>();

            error = null;

            try
            {
                System.DirectoryServices.ActiveDirectory.Forest forest = System.DirectoryServices.ActiveDirectory.Forest.GetCurrentForest();

                System.DirectoryServices.ActiveDirectory.GlobalCatalog gc = forest.FindGlobalCatalog();

                using (DirectorySearcher dsearch = gc.GetDirectorySearcher())
                {
                    // A nonzero PageSize turns on paged searching, so result sets larger than the
                    // server's per-query limit still come back in full, 100 entries per round
                    // trip.
                    dsearch.PageSize = 100;
                    // This affects only the SearchResult. Items are built from
                    // GetDirectoryEntry(), which binds to the object and reads its own properties.
                    dsearch.PropertiesToLoad.Add("cn");

                    String objectClass = "";

                    if (usersWanted)
                    {
                        if(groupsWanted)
                            objectClass = "(|(objectclass=user)(objectclass=group))";
                        else
                            objectClass = "(objectclass=user)";
                    }
                    else
                        objectClass = "(objectClass=group)";

                    if (useFilterAsIs)
                        dsearch.Filter = filter;
                    else
                    {
                        // Escapes the LDAP special characters but keeps * and ?. For example,
                        // usersWanted only with the filter "*ann*" gives
                        // "(&(objectclass=user)(|(cn=*ann*)(displayname=*ann*))(!objectcategory=computer))".
                        // The computer clause is there because computer accounts also carry
                        // objectclass=user.
                        string value = EscapeFilterValueKeepingWildcards(filter);

                        dsearch.Filter = "(&" + objectClass + "(|(cn=" + value + ")(displayname=" + value + "))(!objectcategory=computer))";
                    }

                    using (SearchResultCollection results = dsearch.FindAll())
                    {
                        if (results != null)
                        {
                            foreach (System.DirectoryServices.SearchResult result in results)
                            {
                                using (System.DirectoryServices.DirectoryEntry directoryEntry = result.GetDirectoryEntry())
                                {
                                    ADItem item = GetADItemFromDirectoryEntry(directoryEntry);

                                    bool ignoreItem = false;

                                    // A group whose SID is already in the list, as happens with
                                    // builtin groups that every domain holds under the same SID,
                                    // is not added again. The earlier copy is flagged IsWellKnown
                                    // instead. The check is a linear scan of everything gathered
                                    // so far, and users are never deduplicated.
                                    if (convertDuplicateGroupsToWellknownSID && ADItem.ADType.Group == item.Type)
                                    {
                                        foreach (ADItem item2 in matchedADItems)
                                        {
                                            if(item2.SID == item.SID)
                                            {
                                                item2.IsWellKnown = true;
                                                ignoreItem = true;
                                                break;
                                            }
                                        }
                                    }

                                    if (ignoreItem == false)
                                    {
                                        matchedADItems.Add(item);
                                    }

                                    // The callback runs even when the item was dropped as a
                                    // duplicate, in which case the count passed to it is
                                    // unchanged.
                                    if (null != updateTotalOrNULL)
                                    {
                                        if (updateTotalOrNULL(matchedADItems.Count) == false)
                                        {
                                            return matchedADItems;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a failed forest or catalog lookup, ends the search. error
                // gets the message, and the items gathered so far are still returned.
                D.E(ex.Message);

                error = ex.Message;
            }

            return matchedADItems;
        }

        public static ADItem GetADItemFromDirectoryEntry(DirectoryEntry de)
        {
            // This first property read is what binds the entry. A bind failure therefore throws
            // here, outside the try below, and reaches the caller. An entry without a string cn
            // gives null.
            String cn = de.Properties["cn"].Value as String;

            if (null != cn)
            {
                string distinguishedName = de.Properties["distinguishedName"].Value as String;

                // The cache is checked by DN before any other attribute is read. A cached item is
                // returned as is, even if the directory has changed since it was stored.
                ADItem returnItem = ADCache.GetCachedObject(distinguishedName) as ADItem;

                if (null != returnItem)
                    return returnItem;

                ADItem.ADType itemType;

                List<string> groupDNList = null;

                // The class name is lowercased, so the match ignores case. Any class other than
                // user or group, such as contact, becomes Any.
                switch (de.SchemaClassName.ToLower())
                {
                    case "user":
                        itemType = ADItem.ADType.User;
                        break;

                    case "group":
                        itemType = ADItem.ADType.Group;
                        break;

                    default:
                        itemType = ADItem.ADType.Any;
                        break;
                }

                byte[] SID = de.Properties["objectSid"].Value as byte[];

                try
                {
                    string sSID = null;

                    // The binary SID is copied into unmanaged memory because ConvertSidToStringSid
                    // takes a raw pointer.
                    IntPtr sid = Marshal.AllocHGlobal(SID.Length);

                    Marshal.Copy(SID, 0, sid, SID.Length);

                    ConvertSidToStringSid(sid, ref sSID);

                    // If userPrincipalName is missing or not a string, cn stands in for it. The
                    // domain comes from the DN's DC= parts, and the group DN list is always passed
                    // as null here.
                    returnItem = new ADItem(cn, stringOrAlternateString(de.Properties["userPrincipalName"].Value, cn), getDomainStrFromDN(distinguishedName), sSID, de.Properties["msExchAddressBookPolicyLink"].Value as string, distinguishedName, itemType, groupDNList);

                    Marshal.FreeHGlobal(sid);

                    // Items are stored under their DN. GetADItemFromSID stores the same object
                    // under its SID string, so a change to IsWellKnown shows through both keys.
                    // Any exception in the block above skips the caching and gives null.
                    ADCache.PutCachedObject(distinguishedName, returnItem);

                    return returnItem;
                }
                catch
                { }
            }

            return null;
        }

        /// <summary>
        /// Any value that is not a string, such as null or a multi-valued array, gives
        /// alternateValue instead.
        /// </summary>
        private static string stringOrAlternateString(Object value, string alternateValue)
        {
            string localValue = value as string;

            if (null != localValue)
                return localValue;

            return alternateValue;
        }

        /// <summary>
        /// Walks the DN from the right, peeling off one ",DC=" part at a time.
        /// "CN=Ann,OU=Staff,DC=corp,DC=example" builds ".example", then ".corp.example", and the
        /// leading dot is dropped to give "corp.example". The match is case-sensitive, and a part
        /// counts only when a comma comes before it. With no match, returnStr stays empty and
        /// Substring(1) throws.
        /// </summary>
        private static string getDomainStrFromDN(string dnStr)
        {
            String returnStr = String.Empty;

            for (; ; )
            {
                // note: stop at the CN=
                int i = dnStr.LastIndexOf(",DC=");

                if (-1 == i)
                    break;

                returnStr = "." + dnStr.Substring(i + 4) + returnStr;

                dnStr = dnStr.Remove(i);
            }

            return returnStr.Substring(1);
        }
        #endregion

        #region LDAP stuff

        /// <summary>
        /// Binds to the object and reads its cn. The result is null when no item can be built, and
        /// bind errors reach the caller.
        /// </summary>
        public static string GetNameFromDN(string distinguishedName)
        {
            ADItem item = GetADItemFromDN(distinguishedName);

            if(null != item)
                return item.Name;

            return null;
        }

        public static string GetFQLDAPPath(string distinguishedName)
        {
            System.DirectoryServices.ActiveDirectory.Forest forest =
                    System.DirectoryServices.ActiveDirectory.Forest.GetCurrentForest();

            foreach (System.DirectoryServices.ActiveDirectory.Domain domain in forest.Domains)
            {
                string domainDN = domain.Name;

                domainDN = "DC=" + domainDN.Replace(".", ",DC=");

                int startPos = distinguishedName.IndexOf("DC=");

                // The whole suffix must match, so a DN in "sub.corp.example" matches only that
                // domain and not its parent.
                if (distinguishedName.Substring(startPos) == domainDN)
                {
                    return "LDAP://" + domain.PdcRoleOwner.Name + "/" + distinguishedName;
                }
            }

            return "LDAP://" + distinguishedName;
        }

        public static ADItem GetADItemFromDN(string distinguishedName)
        {
            // DirectoryEntry binds lazily, so the bind and any failure happen inside
            // GetADItemFromDirectoryEntry. The entry is disposed once the ADItem has been built
            // from it.
            using (System.DirectoryServices.DirectoryEntry de = new System.DirectoryServices.DirectoryEntry(GetFQLDAPPath(distinguishedName)))
            {
                return GetADItemFromDirectoryEntry(de);
            }
        }

        /// <summary>
        /// Empty input gives null with error left null. Otherwise the cache is tried by SID string
        /// first. On a miss, the string is turned into binary and then into backslash-hex, and
        /// searched as objectSid with the filter used as is. That means objects of any class match,
        /// computers included. An unparsable SID gives null with error still null.
        /// </summary>
        public static ADItem GetADItemFromSID(string sid, out string error)
        {
            error = null;

            if (String.IsNullOrEmpty(sid))
                return null;

            ADItem returnItem = ADCache.GetCachedObject(sid) as ADItem;

            if (null != returnItem)
                return returnItem;

            IntPtr ptrSid = IntPtr.Zero;

            if (ConvertStringSidToSid(sid, out ptrSid))
            {
                int len = GetLengthSid(ptrSid);
                byte[] sidBytes = new byte[len];

                Marshal.Copy(ptrSid, sidBytes, 0, len);

                Marshal.FreeHGlobal(ptrSid);

                // For example, a SID whose bytes begin 01 05 becomes the filter
                // "(objectSid=\01\05...)". The group deduplication is switched on for this search.
                List<ADItem> searchResults = GetUsersAndOrGroupsInDomain(true, true, "(objectSid=" + ByteArrayToString(sidBytes) + ")", true, null, true, out error);

                if (searchResults.Count >= 1)
                {
                    ADItem item = searchResults[0];

                    // With two or more results, the first item is flagged IsWellKnown. The flag is
                    // written once for each extra result, always on that same item. With a single
                    // result, the item keeps the flag it already had.
                    for (int i = 1; i < searchResults.Count; i++)
                        item.IsWellKnown = true;
                        
                    ADCache.PutCachedObject(sid, item);
                    
                    return item;
                }
            }

            return null;
        }
        #endregion

        #region Forest Stuff
        /// <summary>
        /// Builds one ADDomain per forest domain. Only the DNS name is set, and the FQDN and forest
        /// fields are empty strings.
        /// </summary>
        public static List<ADDomain> GetForestMembers()
        {
            System.DirectoryServices.ActiveDirectory.Forest forest =
                System.DirectoryServices.ActiveDirectory.Forest.GetCurrentForest();


            List<ADDomain> forestListOut = new List<ADDomain>();

            foreach (System.DirectoryServices.ActiveDirectory.Domain domain in forest.Domains)
            {
                forestListOut.Add(new ADDomain(domain.Name, "", ""));
            }

            return forestListOut;
        }
        #endregion

        #region Mailboxes
        public static MailboxItem GetMailboxFromDomain(Guid mailboxGuid, out string error)
        {
            MailboxItem returnMailboxItem = null;

            // ToByteArray and the new Guid(bytes) in UpdateMailboxItemList use the same byte
            // order. So a GUID read back from either attribute compares equal to mailboxGuid, and
            // the hex filter matches the stored binary value.
            string hexStringMailboxGuid = ByteArrayToString(mailboxGuid.ToByteArray());

            List<MailboxItem> matchedMaiboxItems = GetMailboxesInDomain("(|(msExchMailboxGuid=" + hexStringMailboxGuid + ")(msExchArchiveGUID=" + hexStringMailboxGuid + "))", true, null, out error);

            // One directory entry can give both a primary item and an archive item with different
            // GUIDs, and only items whose GUID equals mailboxGuid are counted. If the archive GUID
            // matched, the archive item is returned. Zero matches, or two or more, give null. A
            // failed search leaves the list empty and error set.
            if (matchedMaiboxItems.Count > 0)
            {
                int numMatched = 0;

                foreach (MailboxItem mailboxItem in matchedMaiboxItems)
                {
                    if (mailboxItem.Guid == mailboxGuid)
                    {
                        if (0 == numMatched)
                            returnMailboxItem = mailboxItem;

                        numMatched++;
                    }
                }

                if (1 != numMatched)
                    returnMailboxItem = null;
            }

            return returnMailboxItem;
        }

        /// <summary>
        /// The built-in filter looks for person users whose mailnickname, cn or displayname matches
        /// and who have a mailbox GUID or an archive GUID. Each entry can add up to two items: the
        /// primary named by cn, and the archive named by msExchArchiveName. Exceptions set error,
        /// and the partial list is returned.
        /// </summary>
        public static List<MailboxItem> GetMailboxesInDomain(string filter, bool useFilterAsIs, UpdateProgress updateProgressOrNULL, out string error)
        {
            List<MailboxItem> matchedMaiboxItems = new List<MailboxItem>();

            error = null;

            try
            {
                System.DirectoryServices.ActiveDirectory.Forest forest = System.DirectoryServices.ActiveDirectory.Forest.GetCurrentForest();

                System.DirectoryServices.ActiveDirectory.GlobalCatalog gc = forest.FindGlobalCatalog();

                using (DirectorySearcher dsearch = gc.GetDirectorySearcher())
                {
                    dsearch.PageSize = 100;

                    dsearch.PropertiesToLoad.Add("cn");

                    if (useFilterAsIs)
                        dsearch.Filter = filter;
                    else
                    {
                        string value = EscapeFilterValueKeepingWildcards(filter);

                        dsearch.Filter = "(&(objectclass=user)(objectcategory=person)(|(mailnickname=" + value + ")(cn=" + value + ")(displayname=" + value + "))" + "(|(msExchMailboxGuid=*)(msExchArchiveGUID=*)))";
                    }

                    using (SearchResultCollection results = dsearch.FindAll())
                    {
                        if (results != null)
                        {
                            foreach (System.DirectoryServices.SearchResult result in results)
                            {
                                using (System.DirectoryServices.DirectoryEntry directoryEntry = result.GetDirectoryEntry())
                                {
                                    string cn = directoryEntry.Properties["cn"].Value as string;
                                    string archiveName = directoryEntry.Properties["msExchArchiveName"].Value as string;

                                    if (null != cn)
                                    {
                                        bool shouldContinue;

                                        // This is tried whenever cn exists, but nothing is added
                                        // if msExchMailboxGuid is absent, as with an archive-only
                                        // entry.
                                        UpdateMailboxItemList(cn, "msExchMailboxGuid", directoryEntry, updateProgressOrNULL, ref matchedMaiboxItems, out shouldContinue);

                                        if (false == shouldContinue)
                                            return matchedMaiboxItems;
                                    }

                                    if (null != archiveName)
                                    {
                                        bool shouldContinue;

                                        UpdateMailboxItemList(archiveName, "msExchArchiveGUID", directoryEntry, updateProgressOrNULL, ref matchedMaiboxItems, out shouldContinue);

                                        // Cancelling during the archive step returns the
                                        // partial list, as cancelling during the primary step does.
                                        if (false == shouldContinue)
                                        {
                                            return matchedMaiboxItems;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }

            return matchedMaiboxItems;
        }

        /// <summary>
        /// Adds a MailboxItem only when the named GUID attribute holds bytes, and only then calls
        /// the progress callback with the new count. When no GUID is present, continueProcessing
        /// stays true.
        /// </summary>
        private static void UpdateMailboxItemList(string mailboxName, string adGuidPropertyName, System.DirectoryServices.DirectoryEntry de, UpdateProgress updateProgressOrNULL, ref List<MailboxItem> results, out bool continueProcessing)
        {
            continueProcessing = true;

            byte[] guidBytes = de.Properties[adGuidPropertyName].Value as byte[];

            if (null != guidBytes)
            {
                // this is the SID of the user in the AD
                string sSID = null;

                // Convert the SID byte array to string
                sSID = SidBytesToString(de, sSID);

                ulong recipientTypeDetails = 1; // every mailbox has a default of 1L

                object recipientTypeValue = de.Properties["msExchRecipientTypeDetails"].Value;

                if (null != recipientTypeValue)
                {
                    // ADSI returns 64-bit attributes through DirectoryEntry as COM objects that
                    // implement IADsLargeInteger, so the value has to be taken apart into its high
                    // and low parts.
                    ActiveDs.IADsLargeInteger largeInteger = (ActiveDs.IADsLargeInteger)recipientTypeValue;

                    // Rebuilds the 64-bit value from the two 32-bit halves, e.g. HighPart 1 and
                    // LowPart 5 give 4294967301; when the property is absent it stays 1.
                    recipientTypeDetails = (ulong)largeInteger.LowPart + ((ulong)largeInteger.HighPart << 32);
                }

                // DN and UPN are read as strings and are null when absent.
                results.Add(new MailboxItem(mailboxName, new Guid(guidBytes), de.Properties["distinguishedName"].Value as String, sSID, de.Properties["userPrincipalName"].Value as String, recipientTypeDetails));

                if (null != updateProgressOrNULL)
                {
                    if (updateProgressOrNULL(results.Count) == false)
                    {
                        continueProcessing = false;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// sSID is only the starting value passed by ref to the conversion, and the converted
        /// string is returned. The SID bytes go through the usual sequence: alloc, copy, convert,
        /// free.
        /// </summary>
        private static string SidBytesToString(System.DirectoryServices.DirectoryEntry de, string sSID)
        {
            byte[] SID = de.Properties["objectSid"].Value as byte[];

            IntPtr sid = Marshal.AllocHGlobal(SID.Length);

            Marshal.Copy(SID, 0, sid, SID.Length);

            ConvertSidToStringSid(sid, ref sSID);

            Marshal.FreeHGlobal(sid);

            return sSID;
        }
        #endregion

        #region Address Book Policies
        /// <summary>
        /// Lists policy names through the global catalog and stores them under a fixed cache key,
        /// so later calls skip the directory. The forest and catalog lookups happen outside the
        /// try, so failures there reach the caller.
        /// </summary>
        public static List<string> GetListOfAddressBookPolicies()
        {
            List<string> cachedABPList = ADCache.GetCachedObject("GetListOfAddressBookPolicies.addressBookPolicies") as List<string>;

            if (null != cachedABPList)
                return cachedABPList;

            cachedABPList = new List<string>();

            System.DirectoryServices.ActiveDirectory.Forest forest = System.DirectoryServices.ActiveDirectory.Forest.GetCurrentForest();

            System.DirectoryServices.ActiveDirectory.GlobalCatalog gc = forest.FindGlobalCatalog();

            using (DirectorySearcher dsearch = gc.GetDirectorySearcher())
            {
                dsearch.Filter = "(objectClass=msExchAddressBookMailboxPolicy)";

                try
                {
                    using (SearchResultCollection results = dsearch.FindAll())
                    {
                        if (results != null)
                        {
                            foreach (System.DirectoryServices.SearchResult result in results)
                            {
                                using (System.DirectoryServices.DirectoryEntry directoryEntry = result.GetDirectoryEntry())
                                {
                                    // we knock of the front "cn=" since it's for internal use only
                                    cachedABPList.Add(directoryEntry.Name.Substring(3));
                                }
                            }
                        }
                    }
                }
                catch
                {
                    // A failed search is not cached, so the next call queries again.
                    return cachedABPList;
                }
            }

            ADCache.PutCachedObject("GetListOfAddressBookPolicies.addressBookPolicies", cachedABPList);

            return cachedABPList;
        }

        /// <summary>
        /// A GAL with no query gives false without any lookup. Otherwise membership is decided by
        /// ContainsADItem using the item's SID, and any exception, including one from a null
        /// adItem, also gives false.
        /// </summary>
        public static bool LookForADItemInQuery(ADGALObject galInfo, ADItem adItem)
        {
            if (String.IsNullOrEmpty(galInfo.Query))
                return false;

            try
            {
                return galInfo.ContainsADItem(adItem.SID);
            }
            catch (Exception)
            {

            }

            return false;
        }

        /// <summary>
        /// First gets the cached policy list, then finds the mailbox by GUID, binds its DN to an
        /// ADItem, and tests that item against each policy's GAL. Policies are fetched first, so
        /// with none there is no mailbox search. The result is empty when there are no policies, no
        /// unique mailbox, or no item, and the mailbox search error is discarded.
        /// </summary>
        public static List<string> GetABPListForMailboxItem(Guid guid)
        {
            List<string> abpNameList = new List<string>();

            List<ABPInfo> abpInfoList = GetAddressBookPolicyInfoList();

            if (0 == abpInfoList.Count)
                return abpNameList;

            string error;

            MailboxItem mailbox = GetMailboxFromDomain(guid, out error);

            if (null != mailbox)
            {
                ADItem adItem = GetADItemFromDN(mailbox.DistinguishedName);
                
                if(null != adItem)
                {
                    foreach (ABPInfo abpinfo in abpInfoList)
                    {
                        if (LookForADItemInQuery(abpinfo.GALObject, adItem))
                            abpNameList.Add(abpinfo.Name);
                    }
                }
            }

            return abpNameList;
        }

        /// <summary>
        /// Joins the names with ", ", so ["Sales","Staff"] gives "Sales, Staff" and an empty list
        /// gives "". The separator depends on whether the output is still empty, so ["","B"] gives
        /// "B", but ["A","","C"] gives "A, , C".
        /// </summary>
        public static string ABPListToString(List<string> abpNameList)
        {
            string returnString = string.Empty;

            foreach (string str in abpNameList)
            {
                if (string.IsNullOrEmpty(returnString) == false)
                    returnString += ", ";

                returnString += str;
            }

            return returnString;
        }

        /// <summary>
        /// Runs the same GAL test as GetABPListForMailboxItem, but on the given item directly, with
        /// no mailbox lookup.
        /// </summary>
        public static List<string> GetABPListForUserOrGroup(ADItem userOrGroup)
        {
            List<string> returnList = new List<string>();

            List<ABPInfo> abpInfoList = GetAddressBookPolicyInfoList();

            if (0 == abpInfoList.Count)
                return returnList;

            foreach (ABPInfo abpInfo in abpInfoList)
            {
                if (LookForADItemInQuery(abpInfo.GALObject, userOrGroup))
                    returnList.Add(abpInfo.Name);
            }

            return returnList;
        }

        /// <summary>
        /// Reads the policies from the configuration partition rather than the global catalog. Its
        /// DN, such as "CN=Configuration,DC=corp,DC=example", comes from rootDSE on the default
        /// server. The rootDSE read happens outside the try, so its failures reach the caller.
        /// </summary>
        public static List<ABPInfo> GetAddressBookPolicyInfoList()
        {
            List<ABPInfo> cachedABPInfoList = ADCache.GetCachedObject("GetAddressBookPolicyInfoList") as List<ABPInfo>;

            if (null != cachedABPInfoList)
                return cachedABPInfoList;

            // retrieve via LDAP
            cachedABPInfoList = new List<ABPInfo>();

            string configurationDN;
            using (DirectoryEntry entry = new DirectoryEntry("LDAP://rootDSE"))
            {
                configurationDN = entry.Properties["configurationNamingContext"].Value.ToString();
            }

            using (DirectoryEntry configEntry = new DirectoryEntry("LDAP://" + configurationDN))
            using (DirectorySearcher dsearch = new DirectorySearcher(configEntry))
            {
                dsearch.Filter = "(objectClass=msExchAddressBookMailboxPolicy)";

                try
                {
                    using (SearchResultCollection results = dsearch.FindAll())
                    {
                        if (results != null)
                        {
                            foreach (System.DirectoryServices.SearchResult result in results)
                            {
                                using (System.DirectoryServices.DirectoryEntry directoryEntry = result.GetDirectoryEntry())
                                {
                                    string globalAddressListLink = directoryEntry.Properties["msExchGlobalAddressListLink"].Value as string;

                                    // Policies without a GAL link are skipped. The others get an
                                    // ADGALObject bound to the linked GAL's DN.
                                    if (!String.IsNullOrEmpty(globalAddressListLink))
                                    {
                                        ADGALObject galInfo = new ADGALObject("LDAP://" + globalAddressListLink);
                                        
                                        if (null != galInfo)
                                            cachedABPInfoList.Add(new ABPInfo(directoryEntry.Name, galInfo));
                                    }
                                }
                            }
                        }
                    }
                }
                catch
                {
                    // A failed read is not cached, so the next call reads the policies again.
                    return cachedABPInfoList;
                }
            }

            // Cached only after a complete read, so policies are read once for the lifetime of the
            // cache entry.
            ADCache.PutCachedObject("GetAddressBookPolicyInfoList", cachedABPInfoList);

            return cachedABPInfoList;
        }
        #endregion

        #region Organizations
        /// <summary>
        /// Lists organisational units that have a msExchConfigurationUnitBL value, stripping "OU="
        /// from each name. Nothing is cached, and a failed search returns the names gathered so far
        /// without reporting an error.
        /// </summary>
        public static List<string> GetListOfOrganisations()
        {
            List<string> organisationList = new List<string>();

            System.DirectoryServices.ActiveDirectory.Forest forest = System.DirectoryServices.ActiveDirectory.Forest.GetCurrentForest();

            System.DirectoryServices.ActiveDirectory.GlobalCatalog gc = forest.FindGlobalCatalog();

            using (DirectorySearcher dsearch = gc.GetDirectorySearcher())
            {
                dsearch.Filter = "(&(objectClass=organizationalUnit)(msExchConfigurationUnitBL=*))";

                try
                {
                    using (SearchResultCollection results = dsearch.FindAll())
                    {
                        if (results != null)
                        {
                            foreach (System.DirectoryServices.SearchResult result in results)
                            {
                                using (System.DirectoryServices.DirectoryEntry directoryEntry = result.GetDirectoryEntry())
                                {
                                    // we knock of the front "ou=" since it's for internal use only
                                    organisationList.Add(directoryEntry.Name.Substring(3));
                                }
                            }
                        }
                    }
                }
                catch
                {
                }
            }

            return organisationList;
        }
        #endregion

        #region Domain Level access
        public static string ForestOrDomainName
        {
            get
            {
                // Starts with the domain name from the process environment and switches to the
                // forest's DNS name when the forest lists at least one domain. The forest is
                // looked up twice on each read.
                String returnString = Environment.UserDomainName;

                if(GetForestMembers().Count > 0)
                    returnString = System.DirectoryServices.ActiveDirectory.Forest.GetCurrentForest().Name;

                return returnString;
            }
        }

        /// <summary>
        /// Binds through GetFQLDAPPath so the read goes to the owning domain's PDC. Missing
        /// attributes give null, while an exception gives String.Empty for both the result and
        /// abpLink, so callers see two different "none" values.
        /// </summary>
        internal static string GetUPNAndABPLink(string distinguishedName, out string abpLink)
        {
            try
            {
                using (System.DirectoryServices.DirectoryEntry de = new System.DirectoryServices.DirectoryEntry(GetFQLDAPPath(distinguishedName)))
                {
                    abpLink = de.Properties["msExchAddressBookPolicyLink"].Value as string;

                    return de.Properties["userPrincipalName"].Value as string;
                }
            }
            catch (Exception ex)
            {
                D.E(ex.Message);
            }

            abpLink = String.Empty;

            return String.Empty;
        }

        public static string GetCurrentDomain()
        {
            // Domain.ToString gives the domain's DNS name, which GetCurrentDomainAsDCPath turns
            // into DC= form.
            return System.DirectoryServices.ActiveDirectory.Domain.GetCurrentDomain().ToString();
        }

        public static string GetCurrentDomainAsDCPath()
        {
            return DomainToDCPath(GetCurrentDomain());
        }

        // example: "sub.corp.example" returns "DC=sub,DC=corp,DC=example"
        public static string DomainToDCPath(string domainName)
        {
            string outValue = "";

            int index = 0;

            // Takes the field at index 0, 1, 2 and so on from GetIndexedFieldFromString until it
            // returns null. Each field gets "DC=", and a comma goes in front of every part except
            // the first.
            for (; ; )
            {
                string component = StringOperations.GetIndexedFieldFromString(domainName, index, '.');

                index++;

                if (null == component)
                    break;

                if (outValue != "")
                    outValue += ",";

                outValue += "DC=" + component;
            }

            return outValue;
        }

        /// <summary>
        /// Empty or null input gives "". Otherwise the first three characters are dropped whatever
        /// they are, and the text up to the first unescaped comma is returned with its escapes
        /// kept. "CN=Smith\, Ann,OU=Staff" gives the remainder "Smith\, Ann,OU=Staff". The comma at
        /// 6 follows '\', so the search moves to 11, which gives "Smith\, Ann".
        /// </summary>
        internal static string GetNameOfADObject(string distinguishedName)
        {
            if (String.IsNullOrEmpty(distinguishedName))
                return String.Empty;

            // knock off the leading "CN="
            string remainderPart = distinguishedName.Substring(3);

            // find the next "," that is not escaped as "\,"
            int commaPos = remainderPart.IndexOf(',');
            // Requiring commaPos > 0 keeps the lookback inside the string and stops the loop once
            // IndexOf returns -1.
            while (commaPos > 0 && remainderPart[commaPos - 1] == '\\')
                commaPos = remainderPart.IndexOf(',', commaPos + 1);

            return remainderPart.Substring(0, commaPos);
        }

        /// <summary>
        /// Returns the "S-1-..." strings of every group in the item's tokenGroups, or an empty list
        /// when its DN has no ",DC" part. tokenGroups is a constructed attribute, so it appears
        /// only after being named in RefreshCache. It holds nested and primary group memberships as
        /// well as direct ones.
        /// </summary>
        public static List<string> GetGroupSIDsForADItem(ADItem adItem)
        {
            List<string> sidList = new List<string>();

            string dnPath = adItem.DistinguishedName;

            int posOfDC = dnPath.IndexOf(",DC");

            if (-1 != posOfDC)
            {
                DirectoryEntry adItemForestDE = new DirectoryEntry(adItem.LDAPPath);
                adItemForestDE.RefreshCache(new string[] { "tokenGroups" });

                //store sid containing all groups user is in into array
                foreach (byte[] SID in adItemForestDE.Properties["tokenGroups"])
                {
                    string sidStr = "";

                    IntPtr sid = Marshal.AllocHGlobal(SID.Length);
                    Marshal.Copy(SID, 0, sid, SID.Length);
                    //convert the SID into character to put it into the array
                    ConvertSidToStringSid(sid, ref sidStr);
                    Marshal.FreeHGlobal(sid);
                    sidList.Add(sidStr);
                }

                // The entry is not in a using block, so Close releases the bind here, but only
                // when no exception came before it.
                adItemForestDE.Close();
            }

            return sidList;
        }

        /// <summary>
        /// Returns a new list, leaving list1 unchanged. Items are compared with ==, so ADItem's own
        /// operator decides equality if it defines one, and reference identity otherwise. Each
        /// list2 item removes at most one match, so [A,A,B] minus [A] gives [A,B].
        /// </summary>
        public static List<ADItem> ItemsFromList1ExcludingThoseInList2(List<ADItem> list1, List<ADItem> list2)
        {
            List<ADItem> targetList = new List<ADItem>(list1);

            foreach (ADItem item in list2)
            {
                ADItem foundItem = targetList.Find(item2 => item == item2);

                if (foundItem != null)
                    targetList.Remove(foundItem);
            }

            return targetList;
        }

        /// <summary>
        /// Membership is checked against targetList as it was before this call, so repeats inside
        /// sourceList are all added. For example, [C,C] added to an empty target gives [C,C]. The
        /// same == comparison applies as in ItemsFromList1ExcludingThoseInList2.
        /// </summary>
        public static void AddUsersAndGroupsToListWithoutDuplication(List<ADItem> targetList, List<ADItem> sourceList)
        {
            List<ADItem> newItems = new List<ADItem>();

            foreach (ADItem adItem in sourceList)
            {
                if (targetList.FindIndex(targetItem => adItem == targetItem) == -1)
                    newItems.Add(adItem);
            }

            targetList.AddRange(newItems);
        }

        #endregion

        /// <summary>
        /// Escapes the characters that are special in an LDAP filter value, each as a backslash and
        /// two hex digits, but leaves * and ? alone so they still act as wildcards. "a(b)*" becomes
        /// "a\28b\29*". Each input character is handled once, so a backslash produced here is never
        /// escaped again. Null or empty input is returned unchanged.
        /// </summary>
        private static string EscapeFilterValueKeepingWildcards(string value)
        {
            if (String.IsNullOrEmpty(value))
                return value;

            StringBuilder escaped = new StringBuilder(value.Length);

            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\': escaped.Append("\\5c"); break;
                    case '(': escaped.Append("\\28"); break;
                    case ')': escaped.Append("\\29"); break;
                    case '\0': escaped.Append("\\00"); break;
                    default: escaped.Append(c); break;
                }
            }

            return escaped.ToString();
        }

        /// <summary>
        /// Writes each byte as a backslash and two lowercase hex digits, so {0x01,0x05,0xff} gives
        /// "\01\05\ff". That is the form LDAP filters use to match binary attributes such as
        /// objectSid and the mailbox GUIDs. An empty array gives "".
        /// </summary>
        private static String ByteArrayToString(byte[] bytes)
        {
            StringBuilder hex = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
            {
                hex.Append('\\');
                hex.AppendFormat("{0:x2}", b);
            }

            return hex.ToString();
        }

        /// <summary>
        /// For a DN inside the hosted organisations container, returns the text between the first
        /// ",OU=" and that container. "CN=Ann,OU=Tenant1,OU=Microsoft Exchange Hosted
        /// Organizations,DC=corp" gives "Tenant1". The result is "" when there is no such
        /// container, or when the container itself is the first OU.
        /// </summary>
        internal static string GetOrganisationFromDN(string distinguishedName)
        {
            int hostedStuffPos = distinguishedName.IndexOf(",OU=Microsoft Exchange Hosted Organizations,");

            if (-1 == hostedStuffPos)
                return "";

            int organisationPos = distinguishedName.IndexOf(",OU=");

            if (organisationPos == hostedStuffPos)
                return "";

            return distinguishedName.Substring(organisationPos + 4, hostedStuffPos - organisationPos - 4);
        }

#region Unused Coded
                
        internal static string GetSIDFromDistinguishedName(string distinguishedName)
        {
            try
            {
                using (DirectoryEntry entry = new DirectoryEntry("LDAP://" + distinguishedName))
                {
                    string sSID = null;

                    byte[] SID = entry.Properties["objectSid"].Value as byte[];

                    IntPtr sid = Marshal.AllocHGlobal(SID.Length);

                    Marshal.Copy(SID, 0, sid, SID.Length);

                    ConvertSidToStringSid(sid, ref sSID);

                    Marshal.FreeHGlobal(sid);

                    return sSID;
                }
            }
            catch (Exception)
            {

            }

            return null;
        }
        #endregion
    }

    /// <summary>
    /// Stores a name, an FQDN and a forest FQDN, but only Name can be read. GetForestMembers fills
    /// just the name and passes empty strings for the other two.
    /// </summary>
    public class ADDomain
    {
        String myName, myFQDN, myForestFQDN;

        public ADDomain(String name, String fqdn, String forestFQDN)
        {
            myName = name;
            myFQDN = fqdn;
            myForestFQDN = forestFQDN;
        }

        public String Name { get { return myName; } }
    }
}
