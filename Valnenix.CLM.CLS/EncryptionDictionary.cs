/*
 * A string-to-string dictionary type with no added members.
 */
using System.Collections.Generic;

namespace Valnenix.CLM.CLS
{
    public class EncryptionDictionary : Dictionary<string, string>
    {
    }
}
