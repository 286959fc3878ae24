/*
 * Builds dictionaries that map brace-wrapped token names such as "{Name}" to replacement text,
 * taken either from a branding-texts object through Tokens<BrandConfigurationTexts> or from the
 * current culture's resource set. Both GetTokens overloads add the braces themselves, so the keys
 * can be matched literally inside tokenised text. Fail shows an error box and then ends the
 * process.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Resources;
using System.Threading;
using System.Windows.Forms;

using Config.ConfigTokens;
using Valnenix.BrandConfig;

namespace Valnenix.CLM.Tokeniser
{
    public sealed class Brander
    {
        private Brander()
        {
        }

        public static Dictionary<string, string> GetTokens(BrandConfigurationTexts instanceOfClassWithBranding)
        {
            return ConvertToDictionaryWithFormattedTokenName(new Tokens<BrandConfigurationTexts>(instanceOfClassWithBranding).GetTokens());
        }

        private static Dictionary<string, string> ConvertToDictionaryWithFormattedTokenName(IList<TokenNameValuePair> tokens)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            foreach (TokenNameValuePair token in tokens)
            {
                // The doubled braces are escapes, so a token named ProductName becomes the key
                // "{ProductName}"; a repeated name makes Add throw.
                dictionary.Add(string.Format(@"{{{0}}}", token.TokenName), token.TokenValue);
            }
            return dictionary;
        }

        public static Dictionary<string, string> GetTokens(ResourceManager resourceManager)
        {
            Dictionary<string, string> brandTokenStringValues = new Dictionary<string, string>();
            // With both flags true, a missing resource set is loaded and parent cultures are tried
            // in turn.
            IDictionaryEnumerator strings = resourceManager.GetResourceSet(Thread.CurrentThread.CurrentCulture, true, true).GetEnumerator();
            while (strings.MoveNext())
            {
                string entryName = strings.Key.ToString();
                // Only keys that start with "IDS_TOKEN_" are kept, and the full key inside braces
                // becomes the token name.
                if (entryName.IndexOf("IDS_TOKEN_", StringComparison.Ordinal) == 0)
                {
                    object value = resourceManager.GetObject(entryName);
                    // Entries whose value is not a string are skipped.
                    if (value is string)
                    {
                        brandTokenStringValues.Add("{" + entryName + "}", value as string);
                    }
                }
            }
            return brandTokenStringValues;
        }

        public static void Fail(string message)
        {
            // The message is joined directly to the closing sentence, so callers end it with their
            // own punctuation and space.
            MessageBox.Show(message + "This application will now close.", "Execution error.", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            // Exit code 1; the caller's code after Fail does not run.
            Environment.Exit(1);
        }
    }
}
