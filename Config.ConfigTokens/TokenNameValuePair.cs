/*
 * Holds an immutable pair of name and value strings with value equality, so pairs with equal name
 * and value match and hash alike.
 */
using System;

namespace Config.ConfigTokens
{
    public class TokenNameValuePair : IEquatable<TokenNameValuePair>
    {
        private readonly string tokenName;

        private readonly string tokenValue;

        public TokenNameValuePair(string tokenName, string tokenValue)
        {
            this.tokenName = tokenName;
            this.tokenValue = tokenValue;
        }

        public string TokenName
        {
            get { return tokenName; }
        }

        public string TokenValue
        {
            get { return tokenValue; }
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = tokenName != null ? tokenName.GetHashCode() : 0;
                // The name's hash is multiplied by 397 and XORed with the value's hash. unchecked
                // lets the product wrap instead of throwing on overflow, and a null field counts
                // as 0.
                return (hash * 397) ^ (tokenValue != null ? tokenValue.GetHashCode() : 0);
            }
        }

        public override bool Equals(object other)
        {
            return Equals(other as TokenNameValuePair);
        }

        public bool Equals(TokenNameValuePair other)
        {
            // A null other gives false. The same instance gives true. Otherwise both name and
            // value must match by ordinal string Equals.
            return (other != null)
                   && ((ReferenceEquals(this, other))
                       || (tokenName.Equals(other.tokenName)) && (tokenValue.Equals(other.tokenValue)));
        }
    }
}
