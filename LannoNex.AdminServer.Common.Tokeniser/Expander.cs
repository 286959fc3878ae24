using System;
using System.Collections.Generic;
using System.Resources;
using LannoNex.AdminServer.Brand.Common.ResBr;
using System.Windows.Forms;

namespace LannoNex.AdminServer.Common.Tokeniser
{
  public class Expander 
  {
    private const string TokeniserName = "(ALVIRIO Common)";
    private Dictionary<string, string> myTokens;
    private static Expander ourExpander;
    private string[] myListOfAllowedUnusedTokens = new string[]
    {
     "{IDS_TOKEN_PC_PRODUCT_NAME}",
     "{IDS_TOKEN_EW_PRODUCT_NAME}",
     "{IDS_TOKEN_MORE_LICENCING_INFO}",
     "{IDS_TOKEN_COMPANY_NAME}",
     "{IDS_TOKEN_AS_PRODUCT_NAME}",
     "{IDS_TOKEN_AS_FEATURE_NAME_MODIFIER}",
     "{IDS_TOKEN_AS_FEATURE_NAME_MODIFIER_ASCII}",
     "{IDS_TOKEN_AS_FEATURE_NAME_MODIFIER_HTML}",
     "{IDS_TOKEN_AS_SERVICE_NAME_MODIFIER_ASCII}"
    };

    private Expander()
    {
      myTokens = GetTokens(ResourceObjects.ResourceManager);
    }

    private bool tokenIsAllowedToBeUnused(string str)
    {
      if (null == myListOfAllowedUnusedTokens)
      {
        return false;
      }
      foreach (string s in myListOfAllowedUnusedTokens)
      {
        if (s == str)
        {
          return true;
        }
      }
      return false;
    }


    private Dictionary<string, string> GetTokens(ResourceManager resourceManager)
    {
      Dictionary<string, string> tokens = new Dictionary<string, string>();

      // The token names come from the neutral resources, which hold them all; each value is read
      // for the UI culture of the calling thread when the Expander is first built, and later
      // culture changes are not picked up.
      System.Resources.ResourceSet resourceSet = resourceManager.GetResourceSet(System.Globalization.CultureInfo.InvariantCulture, true, true);
      System.Collections.IDictionaryEnumerator enumerator = resourceSet.GetEnumerator();

      while(enumerator.MoveNext())
      {
        string key = enumerator.Key.ToString();
        // Only resources whose name starts with "IDS_TOKEN_" become tokens, stored with braces
        // added, so "IDS_TOKEN_COMPANY_NAME" is matched as "{IDS_TOKEN_COMPANY_NAME}". Non-string
        // values are skipped.
        if (key.IndexOf("IDS_TOKEN_") == 0)
        {
          object resource = resourceManager.GetObject(key);
          if (resource is string)
          {
            tokens.Add("{" + key + "}", resource as string);
          }
        }
      }
      return tokens;
    }

    public static string ExpandTokenisedString(string tokenisedString)
    {
      // Text without '{' cannot hold a token, so it is returned as is and the shared Expander is
      // not created. A null argument throws here.
      if (tokenisedString.Contains("{"))
      {
        return OurExpander.ExpandATokenisedString(tokenisedString);
      }
      return tokenisedString;
    }

    private static Expander OurExpander
    {
      get
      {
        // Created lazily on first use with no locking.
        if (null == ourExpander)
        {
          ourExpander = new Expander();
        }
        return ourExpander;
      }
    }

    private static void Fail(string message)
    {
      // The message is expected to end with its own separator, since the closing sentence is
      // appended directly.
      MessageBox.Show(message + "This application will now close.", 
        "Execution error.", 
        MessageBoxButtons.OK, 
        MessageBoxIcon.Exclamation);
      // Quit the application with error return (non-zero).
      Environment.Exit(1);
    }

    private string ExpandATokenisedString(string tokenisedString)
    {
      foreach (KeyValuePair<string, string> kvp in myTokens)
      {
        if (tokenisedString.Contains(kvp.Key))
        {
          // Expanding the value itself detects a token whose replacement text contains another
          // token; such a value changes when expanded, and that ends the application through Fail
          // instead of being substituted. A value holding its own token is caught first, since
          // expanding it would never end.
          if (kvp.Value.Contains(kvp.Key) || ExpandTokenisedString(kvp.Value) != kvp.Value)
          {
            Fail("Nested token expansion detected. " +
              "'" +
              kvp.Value +
              "'.");
          }
          // Replaces every occurrence of this token; tokens not present in the resource set stay
          // in the text unchanged.
          tokenisedString = tokenisedString.Replace(kvp.Key, kvp.Value);
        }
      }
      return tokenisedString;
    }

    private string getNextToken(ref string workStr)
    {
      // does the string have the possibilty of containing the start of a token
      int start = workStr.IndexOf('{');
      // A token needs at least three characters from '{', for example "{a}".
      if ((start == -1) || (start+2 >= workStr.Length))
      {
        // no or no remaining space for valid token
        workStr = "";
        return "";
      }

      for (int i = start; i < workStr.Length; i++)
      {
        switch(workStr[i])
        {
          case '{':
            // A later '{' restarts the token, so "{a{b}" yields "{b}".
            start = i;
            break;

          case '}':
            string returnVal = workStr.Substring(start, i - start + 1);
            workStr = workStr.Substring(i + 1);

            // the found token must have at least one character between the brackets
            if (returnVal.Length < 2)
            {
              return "";
            }

            // The token name cannot be just a number
            Int32 result = 0;
            // A purely numeric name such as "{0}" is rejected so format placeholders are not
            // treated as tokens.
            if (Int32.TryParse(returnVal.Substring(1, returnVal.Length - 2), out result))
            {
              return "";
            }

            // The name can only consist of alphanumeric chars or _
            for (int j = 1; j < returnVal.Length - 1; j++)
            {
              char c = returnVal[j];
              if (((c >= 'a') && (c <= 'z')) ||
                ((c >= 'A') && ( c <= 'Z')) ||
                ((c >= '0') && (c <= '9')) ||
                (c == '_'))
              {
              }
              else
              {
                return "";
              }
            }
            return returnVal;
        }
      }
      workStr = "";
      return "";
    }


  }

}
