/*
 * A string-to-string dictionary for OEM properties that adds nothing to Dictionary's behavior.
 */
using System.Collections.Generic;

using LannoNex.Diagnostics;

namespace Valnenix.OEM.CLM.OEM
{
    public class OEMPropertyDictionary : Dictionary<string,string>
    {
        public OEMPropertyDictionary()
            : base()
        {
        }
    }
}
