/*
 * Checks the StringOperations field helpers: bracketed fields that nest, indexed fields split on a
 * separator, and key/value pairs split at the first equals sign.
 */
using System;
using LannoNex.General;
using Xunit;

namespace LannoNex.Tests.General
{
    public class StringOperationsTests
    {
        [Fact]
        public void BracketedFieldsNestAndKeepTheirSeparators()
        {
            // The registry form of a server entry: [source];[[Address=...];[Port=...]].
            string server = StringOperations.BracketString("Address=host") + ";" + StringOperations.BracketString("Port=9000");
            // Separators inside brackets belong to the field, so index 1 of the entry returns the
            // whole inner server string, and its own index 1 is Port=9000.
            string entry = StringOperations.BracketString("Registry;manual") + ";" + StringOperations.BracketString(server);

            Assert.Equal("Registry;manual", StringOperations.GetBracketedStringWithIndex(entry, 0, ';'));
            Assert.Equal(server, StringOperations.GetBracketedStringWithIndex(entry, 1, ';'));
            Assert.Equal("9000", StringOperations.StringKeyValuePair(StringOperations.GetBracketedStringWithIndex(server, 1, ';')).Value);
        }

        [Theory]
        [InlineData("[a];[b]", 2, typeof(ArgumentOutOfRangeException))]
        [InlineData("[a];b", 1, typeof(FormatException))]
        public void BadFieldThrows(string source, int index, Type exceptionType)
        {
            Assert.Throws(exceptionType, () => StringOperations.GetBracketedStringWithIndex(source, index, ';'));
        }

        [Fact]
        public void IndexedFieldIsNullPastTheEnd()
        {
            // The index is zero-based, so index 2 of three fields is "example". One past the end
            // gives null instead of throwing.
            Assert.Equal("example", StringOperations.GetIndexedFieldFromString("sub.corp.example", 2, '.'));
            Assert.Null(StringOperations.GetIndexedFieldFromString("sub.corp.example", 3, '.'));
        }

        [Fact]
        public void KeyValueSplitsAtTheFirstEquals()
        {
            // Only the first '=' splits the string, so values may contain '=' themselves.
            var pair = StringOperations.StringKeyValuePair("Address=a=b");
            Assert.Equal("Address", pair.Key);
            Assert.Equal("a=b", pair.Value);
        }
    }
}
