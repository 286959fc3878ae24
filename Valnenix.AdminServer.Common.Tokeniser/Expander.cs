/*
 * Replaces brace-wrapped resource tokens in strings with their localized text. One lazily created
 * instance builds a map once, from each IDS_TOKEN_ resource whose value is a string. The static
 * ExpandTokenisedString sends any string that contains '{' through that map. A replacement value
 * that would itself expand is fatal: a message box is shown and the process exits. A scanner is
 * also provided that pulls brace-delimited identifier tokens out of a string one at a time.
 */
using Valnenix.AdminServer.Brand.Common.ResBr;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Resources;
using System.Windows.Forms;

namespace Valnenix.AdminServer.Common.Tokeniser
{
    public class Expander
    {
        private static Expander ourExpander;
        /// <summary>
        /// Exact-match list searched by tokenIsAllowedToBeUnused; entries include the braces, in
        /// the same form as the keys of myTokens.
        /// </summary>
        private readonly string[] myListOfAllowedUnusedTokens = new string[] { "{IDS_TOKEN_PC_PRODUCT_NAME}",
                                                                               "{IDS_TOKEN_EW_PRODUCT_NAME}",
                                                                               "{IDS_TOKEN_MORE_LICENCING_INFO}",
                                                                               "{IDS_TOKEN_COMPANY_NAME}",
                                                                               "{IDS_TOKEN_AS_PRODUCT_NAME}",
                                                                               "{IDS_TOKEN_AS_FEATURE_NAME_MODIFIER}",
                                                                               "{IDS_TOKEN_AS_FEATURE_NAME_MODIFIER_ASCII}",
                                                                               "{IDS_TOKEN_AS_FEATURE_NAME_MODIFIER_HTML}",
                                                                               "{IDS_TOKEN_AS_SERVICE_NAME_MODIFIER_ASCII}"};

        private const string TokeniserName = "(AS Common)";
        /// <summary>
        /// Keys are resource names wrapped in braces, so IDS_TOKEN_COMPANY_NAME becomes
        /// {IDS_TOKEN_COMPANY_NAME}; filled by the constructor and only read afterwards.
        /// </summary>
        private readonly Dictionary<string, string> myTokens;

        private Expander()
        {
            myTokens = this.GetTokens(ResourceObjects.ResourceManager);
        }

        /// <summary>
        /// True only when str equals an entry exactly, braces and case included.
        /// </summary>
        private bool tokenIsAllowedToBeUnused(string str) {
          if ( myListOfAllowedUnusedTokens == null)
            return false;

          foreach (var item in myListOfAllowedUnusedTokens) {
            if (item == str) {
              return true;
            }
          }

          return false;
        }

        private Dictionary<string, string> GetTokens(ResourceManager resourceManager)
        {
            Dictionary<string, string> resultsDictionary = new Dictionary<string, string>();
            // The names are enumerated from the neutral resources, which hold every token; each
            // value is read for the UI culture, falling back to parent cultures.
            ResourceSet resourceSet = resourceManager.GetResourceSet(System.Globalization.CultureInfo.InvariantCulture, true, true);
           
            IDictionaryEnumerator enumerator = resourceSet.GetEnumerator();
            while (enumerator.MoveNext())
            {
                string resourceKey = enumerator.Key.ToString();
                if (resourceKey.IndexOf("IDS_TOKEN_") == 0)
                {
                    System.Object resource = resourceManager.GetObject(resourceKey);
                    // A resource that is not a string, such as an image, gives null here and is
                    // skipped.
                    var stringResource = resource as string;
                    if (stringResource != null)
                    {
                        resultsDictionary.Add('{' + resourceKey + '}', stringResource);
                    }
                }
            }
            return resultsDictionary;
        }

        /// <summary>
        /// Strings without '{' come back unchanged without creating the instance, so the token
        /// resources load only on first real use; "About {IDS_TOKEN_AS_PRODUCT_NAME}" has that
        /// token replaced.
        /// </summary>
        public static string ExpandTokenisedString(string tokenisedString)
        {
            if (tokenisedString.Contains("{"))
            {
                return OurExpander.ExpandATokenisedString(tokenisedString);
            }
            else
            {
                return tokenisedString;
            }
        }

        private static Expander OurExpander
        {
            get
            {
                if (ourExpander == null)
                {
                    ourExpander = new Expander();
                }
                return ourExpander;
            }
        }

        /// <summary>
        /// Shows the message in a warning box, then ends the process with exit code 1, so the
        /// caller never regains control.
        /// </summary>
        private static void Fail(string message)
        {
            MessageBox.Show(message + "This application will now close.", "Execution error.", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            Environment.Exit(1);
        }

        /// <summary>
        /// Replaces every occurrence of each known token that is present. Text in braces that is
        /// not a known token, such as {0}, stays as it is. The nesting check ensures no replacement
        /// brings in a known token, so one pass completes the expansion.
        /// </summary>
        private string ExpandATokenisedString(string tokenisedString)
        {
            foreach (var item in myTokens)
            {
                if (tokenisedString.Contains(item.Key))
                {
                    // A replacement value that still changes when expanded contains another token,
                    // so nesting is refused outright rather than expanded in several passes. Fail
                    // never returns, because the process exits. A value holding its own token is
                    // caught first, since expanding it would never end.
                    if (item.Value.Contains(item.Key) || ExpandTokenisedString(item.Value) != item.Value)
                    {
                        Fail("Nested token expansion detected. '" + item.Value + "'.");
                    }
                    tokenisedString = tokenisedString.Replace(item.Key, item.Value);
                }
            }
            return tokenisedString;
        }

        /// <summary>
        /// Returns the next identifier-like token and moves workStr past it. The result is empty
        /// for an integer group or one holding characters other than ASCII letters, digits and
        /// underscore, so callers loop until workStr is empty rather than testing the result.
        /// </summary>
        private string getNextToken(ref string workStr)
        {
            int start = workStr.IndexOf('{');
            // At least two characters must follow '{'; "{}" alone stops here, yet "x{}y" passes
            // and yields "{}".
            if (start==-1 || start+2>=workStr.Length)
            {
                workStr = "";
                return "";
            }
            for (int i = start; i<workStr.Length; i++)
            {
                switch (workStr[i])
                {
                    // A later '{' restarts the token, so the innermost group wins: "a{b{C_1}d"
                    // yields "{C_1}" and leaves "d".
                    case '{': start = i; break;
                    case '}':
                        {
                            string tok = workStr.Substring(start, i - start + 1);
                            workStr = workStr.Substring(i + 1);
                            if (tok.Length < 2)
                                return "";
                            int n = 0;
                            if(int.TryParse(tok.Substring(1, tok.Length-2), out n)) {
                                return "";
                            }
                            for(int j = 1; j< tok.Length-1; j++)
                            {
                                char c = tok[j];
                                if (!(c >= 'a' && c <= 'z') && !(c >= 'A' && c <= 'Z') && !(c >= '0' && c <= '9') && c != '_')
                                {
                                    return "";
                                }
                            }
                            return tok;
                        }
                }
            }
            // A '{' with no closing '}' drops the rest of the string.
            workStr = "";
            return "";
        }
    }
}
