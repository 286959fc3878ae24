/*
 * Reads the public string-typed properties of the wrapped object by reflection and returns each
 * one as a pair of property name and current value. GetTokens hands off to GatherTokenPairs, which
 * reads each property picked by GatherStringProperties from the instance given to the constructor.
 * Values therefore reflect the object's state at each call, not at construction.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Config.ConfigTokens
{
    public class Tokens<T>
    {
        private T instanceOfClassWithTokens;

        public Tokens(T classWithTokens)
        {
            instanceOfClassWithTokens = classWithTokens;
        }

        public IList<TokenNameValuePair> GetTokens()
        {
            return GatherTokenPairs();
        }

        private IList<TokenNameValuePair> GatherTokenPairs()
        {
            IList<TokenNameValuePair> tokenNameValuePairList = new List<TokenNameValuePair>();

            IEnumerable<PropertyInfo> matchingProperties = GatherStringProperties();

            foreach (var property in matchingProperties)
            {
                // A property holding null gives an empty value.
                var pair = new TokenNameValuePair(property.Name, (property.GetValue(instanceOfClassWithTokens, null) ?? string.Empty).ToString());
                tokenNameValuePairList.Add(pair);
            }

            return tokenNameValuePairList;
        }

        private IEnumerable<PropertyInfo> GatherStringProperties()
        {
            var instanceType = instanceOfClassWithTokens.GetType();

            // Uses the runtime type rather than T, so string properties declared on a derived type
            // are included. GetProperties with no flags returns public instance and static
            // properties.
            return instanceType.GetProperties().Where(x => x.PropertyType.FullName == "System.String");
        }
    }
}
