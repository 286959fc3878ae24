using System;
using System.Collections.Generic;

namespace LannoNex.General
{
    /// <summary>
    /// Builds and reads lists of bracketed fields such as [a];[b];[[c];[d]]. A field may itself hold
    /// a bracketed list, so separators and brackets inside a field are skipped when splitting.
    /// </summary>
    public static class StringOperations
    {
        private const char OpenBracket = '[';
        private const char CloseBracket = ']';

        public static string BracketString(string value)
        {
            return OpenBracket + value + CloseBracket;
        }

        /// <summary>
        /// Returns the content of the field at the zero-based index, without its outer brackets.
        /// Throws ArgumentOutOfRangeException when there is no such field and FormatException when
        /// the field is not bracketed.
        /// </summary>
        public static string GetBracketedStringWithIndex(string source, int index, char separator)
        {
            List<string> fields = SplitOutsideBrackets(source, separator);
            if (index < 0 || index >= fields.Count)
            {
                throw new ArgumentOutOfRangeException("index", index, "No field " + index + " in '" + source + "'.");
            }
            string field = fields[index];
            if (field.Length < 2 || field[0] != OpenBracket || field[field.Length - 1] != CloseBracket)
            {
                throw new FormatException("Field " + index + " of '" + source + "' is not bracketed.");
            }
            return field.Substring(1, field.Length - 2);
        }

        /// <summary>
        /// Returns the field at the zero-based index of a plain separated list, or null past its end.
        /// </summary>
        public static string GetIndexedFieldFromString(string source, int index, char separator)
        {
            string[] fields = source.Split(separator);
            if (index < 0 || index >= fields.Length)
            {
                return null;
            }
            return fields[index];
        }

        /// <summary>
        /// Splits "Key=Value" at the first '='; the value may contain further '=' characters.
        /// </summary>
        public static KeyValuePair<string, string> StringKeyValuePair(string keyAndValue)
        {
            int equals = keyAndValue.IndexOf('=');
            if (equals < 0)
            {
                throw new FormatException("'" + keyAndValue + "' is not of the form Key=Value.");
            }
            return new KeyValuePair<string, string>(keyAndValue.Substring(0, equals), keyAndValue.Substring(equals + 1));
        }

        private static List<string> SplitOutsideBrackets(string source, char separator)
        {
            List<string> fields = new List<string>();
            int depth = 0;
            int start = 0;
            for (int i = 0; i < source.Length; i++)
            {
                char c = source[i];
                if (c == OpenBracket)
                {
                    depth++;
                }
                else if (c == CloseBracket)
                {
                    depth--;
                }
                else if (c == separator && depth == 0)
                {
                    fields.Add(source.Substring(start, i - start));
                    start = i + 1;
                }
            }
            fields.Add(source.Substring(start));
            return fields;
        }
    }
}
