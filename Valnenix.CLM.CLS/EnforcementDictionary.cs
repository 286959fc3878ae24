/*
 * Maps string keys to Enforcements values, and its constructor only calls the base constructor.
 */
using System.Collections.Generic;
using Valnenix.CLM.SharedTypes.Rules;

namespace Valnenix.CLM.CLS
{
    public class EnforcementDictionary : Dictionary<string, Enforcements>
    {
        public EnforcementDictionary()
            : base()
        {
        }
    }
}
