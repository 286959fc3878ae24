/*
 * Replaces brace-wrapped tokens in text with the current brand's values, using one shared Expander
 * whose token dictionary is loaded from the brand texts when it is built. ExpandTokenisedString is
 * the entry point and creates that instance when first needed. A matched value that itself still
 * expands ends the process through Brander.Fail.
 */
using System.Collections.Generic;

namespace Valnenix.CLM.Tokeniser {
    public class Expander {
        private Expander() {
            // Get the tokens for the brand we are building right now.
            myTokens = Brander.GetTokens(Valnenix.BrandConfig.BrandResourceWrapper.BrandSpecific.Texts);
        }

        public static string Init() {
            // Calling Init again replaces the shared instance and reloads the tokens.
            ourExpander = new Expander();
            return ourExpander.MangledBrandID();
        }

        /// <summary>
        /// The first text holding "{" runs Init unless a caller already did. Text without "{" is
        /// returned unchanged.
        /// </summary>
        public static string ExpandTokenisedString(string tokenisedString) {
            if (tokenisedString.Contains("{")) {
                if (ourExpander == null) {
                    Init();
                }
                return ourExpander.ExpandATokenisedString(tokenisedString);
            } else {
                return tokenisedString;
            }
        }

        public static string ConvertToLf(string text) {
            // Turns the literal four characters backslash, r, backslash, n into a real CR LF pair.
            return text.Replace("\\r\\n", "\r\n");
        }

        private string MangledBrandID() {
            return "";
        }

        private string ExpandATokenisedString(string tokenisedString) {
            foreach (KeyValuePair<string, string> keyValuePair in myTokens) {
                if (tokenisedString.Contains(keyValuePair.Key)) {
                    // Expanding the value tests whether it holds a known token; a value without
                    // "{" comes back unchanged at once.
                    if (ExpandTokenisedString(keyValuePair.Value) != keyValuePair.Value) {
                        Brander.Fail("Nested token expansion detected. '" + keyValuePair.Value + "'.");
                    }
                    // Replaces every occurrence of this key, in the order the dictionary
                    // enumerates.
                    tokenisedString = tokenisedString.Replace(keyValuePair.Key, keyValuePair.Value);
                }
            }

            return tokenisedString;
        }


        private readonly Dictionary<string, string> myTokens;
        /// <summary>
        /// Null until Init or the first expansion of text containing "{".
        /// </summary>
        private static Expander ourExpander;
    }
}
