using System;
using System.Collections.Generic;

namespace LannoNex.General.ActiveDirectory
{
    /// <summary>
    /// Directory results kept by key for a while, so repeated look-ups do not query the directory again.
    /// An entry lives for EntryLifetime; after that the next look-up misses and reads the directory afresh.
    /// A null key caches nothing.
    /// </summary>
    public class ADCache
    {
        static readonly TimeSpan EntryLifetime = TimeSpan.FromMinutes(10);

        static readonly Dictionary<string, KeyValuePair<DateTime, object>> ourEntries = new Dictionary<string, KeyValuePair<DateTime, object>>();

        public static object GetCachedObject(string key)
        {
            if (null == key)
                return null;

            lock (ourEntries)
            {
                KeyValuePair<DateTime, object> entry;

                if (!ourEntries.TryGetValue(key, out entry))
                    return null;

                if (DateTime.UtcNow >= entry.Key)
                {
                    ourEntries.Remove(key);
                    return null;
                }

                return entry.Value;
            }
        }

        public static void PutCachedObject(string key, object value)
        {
            if (null == key)
                return;

            lock (ourEntries)
            {
                ourEntries[key] = new KeyValuePair<DateTime, object>(DateTime.UtcNow + EntryLifetime, value);
            }
        }
    }
}
