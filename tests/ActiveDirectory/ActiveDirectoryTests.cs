/*
 * These tests check the static helpers of ADCoreProvider and the shared ADCache: turning a domain
 * into a DC path, taking a name from a distinguished name, building wildcard filters, merging and
 * excluding lists of ADItem, comparing items, joining policy names and looking items up through
 * the cache. The fixture items are built so that two of them share one SID but have different
 * distinguished names, which lets each list test show that matching goes by SID and not by DN.
 * ADCache is called statically, so its state lasts across tests, and the cache tests use random
 * keys to stay clear of one another.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using LannoNex.General.ActiveDirectory;
using Xunit;

namespace LannoNex.Tests.ActiveDirectory
{
    public class ActiveDirectoryTests
    {
        static ADItem Item(string name, string sid, string dn)
        {
            // Only the name, an address made from the name, the domain, the SID and the DN vary;
            // the other arguments are always null and the type is always User.
            return new ADItem(name, name + "@corp.example", "corp.example", sid, null, dn, ADItem.ADType.User, null);
        }

        readonly ADItem jo = Item("Jo", "S-1-5-21-1-2-3-1001", "CN=Jo,OU=Users,DC=corp,DC=example");
        /// <summary>
        /// Same SID as jo under a different DN, so any test that treats jo and joInChild as one
        /// item proves that matching ignores the DN.
        /// </summary>
        readonly ADItem joInChild = Item("Jo", "S-1-5-21-1-2-3-1001", "CN=Jo,OU=Users,DC=child,DC=corp,DC=example");
        readonly ADItem al = Item("Al", "S-1-5-21-1-2-3-1002", "CN=Al,OU=Users,DC=corp,DC=example");
        readonly ADItem admins = Item("Administrators", "S-1-5-32-544", "CN=Administrators,CN=Builtin,DC=corp,DC=example");

        [Theory]
        [InlineData("sub.corp.example", "DC=sub,DC=corp,DC=example")]
        [InlineData("corp", "DC=corp")]
        public void DomainBecomesDCPath(string domain, string expected)
        {
            Assert.Equal(expected, ADCoreProvider.DomainToDCPath(domain));
        }

        [Fact]
        public void ObjectNameIsTakenFromADistinguishedNameUnderAnOU()
        {
            // The method is non-public and static, so it is reached by reflection; if it is
            // renamed or made an instance method, getName is null and the test fails with a
            // NullReferenceException rather than an assertion.
            MethodInfo getName = typeof(ADCoreProvider).GetMethod("GetNameOfADObject", BindingFlags.NonPublic | BindingFlags.Static);

            Assert.Equal("Jo", getName.Invoke(null, new object[] { "CN=Jo,OU=Users,DC=corp,DC=example" }));
            // The escaped comma inside the CN must survive with its backslash, so the name has to
            // end at the first unescaped comma.
            Assert.Equal(@"Baxter\, Jo", getName.Invoke(null, new object[] { @"CN=Baxter\, Jo,OU=Users,DC=corp,DC=example" }));
        }

        /// <summary>
        /// Together the cases state the rule: empty text becomes *, plain text is wrapped in stars,
        /// and text that already holds * or ? is passed through unchanged.
        /// </summary>
        [Theory]
        [InlineData("", "*")]
        [InlineData("jo", "*jo*")]
        [InlineData("jo*", "jo*")]
        [InlineData("j?", "j?")]
        public void WildFilterWrapsPlainText(string filter, string expected)
        {
            Assert.Equal(expected, ADCoreProvider.GetWildFilter(filter));
        }

        [Fact]
        public void ExclusionMatchesBySIDAndRemovesOneCopyPerItem()
        {
            // Trace: joInChild in list 2 takes out jo, the first item with its SID, and admins
            // takes out admins; al and the second copy of the SID, joInChild, stay in their order,
            // while list1 itself keeps all four items.
            List<ADItem> list1 = new List<ADItem> { jo, al, joInChild, admins };

            List<ADItem> result = ADCoreProvider.ItemsFromList1ExcludingThoseInList2(list1, new List<ADItem> { joInChild, admins });

            Assert.Equal(2, result.Count);
            Assert.Same(al, result[0]);
            Assert.Same(joInChild, result[1]);
            Assert.Same(jo, list1[0]);
            Assert.Equal(4, list1.Count);
        }

        [Fact]
        public void AddingSkipsItemsAlreadyInTheTarget()
        {
            List<ADItem> target = new List<ADItem> { jo };

            // joInChild is skipped because jo's SID is already in the target, while al and admins
            // are appended in order.
            ADCoreProvider.AddUsersAndGroupsToListWithoutDuplication(target, new List<ADItem> { joInChild, al, admins });

            Assert.Equal(3, target.Count);
            Assert.Same(jo, target[0]);
            Assert.Same(al, target[1]);
            Assert.Same(admins, target[2]);
        }

        [Fact]
        public void ItemsCompareBySIDAndAgainstNull()
        {
            // Equality follows the SID, and null is allowed on either side of == and != without
            // throwing.
            Assert.True(jo == joInChild);
            Assert.True(jo != al);
            Assert.True((ADItem)null != jo);
            Assert.False(jo == (ADItem)null);
            Assert.True((ADItem)null == (ADItem)null);
        }

        [Theory]
        [InlineData(new string[0], "")]
        [InlineData(new[] { "Sales" }, "Sales")]
        [InlineData(new[] { "Sales", "Support", "Staff" }, "Sales, Support, Staff")]
        public void PolicyNamesAreJoinedWithCommas(string[] names, string expected)
        {
            Assert.Equal(expected, ADCoreProvider.ABPListToString(new List<string>(names)));
        }

        [Fact]
        public void ItemLookedUpBySIDComesFromTheCache()
        {
            // The random suffix keeps this SID out of anything the shared cache already holds, so
            // Assert.Same can only pass if the cached instance is returned.
            string sid = "S-1-5-21-9-8-7-" + Guid.NewGuid().ToString("N").Substring(0, 6);
            ADItem cached = Item("Cached", sid, "CN=Cached,DC=corp,DC=example");
            ADCache.PutCachedObject(sid, cached);

            string error;
            Assert.Same(cached, ADCoreProvider.GetADItemFromSID(sid, out error));
            Assert.Null(error);
        }

        [Fact]
        public void CacheKeepsTheLastValuePerKeyAndAcceptsNullKeys()
        {
            string key = "test." + Guid.NewGuid();
            Assert.Null(ADCache.GetCachedObject(key));

            ADCache.PutCachedObject(key, "first");
            ADCache.PutCachedObject(key, "second");
            Assert.Equal("second", ADCache.GetCachedObject(key));

            // A null key is accepted without throwing, and reading with a null key gives null
            // rather than the value put under it.
            ADCache.PutCachedObject(null, "ignored");
            Assert.Null(ADCache.GetCachedObject(null));
        }
    }
}
