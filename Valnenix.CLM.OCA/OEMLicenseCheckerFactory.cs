using System;
using System.Diagnostics;

using LannoNex.CLM.Core;
using LannoNex.Diagnostics;

namespace Valnenix.CLM.OCA
{
    /// <summary>
    /// Creates the OEM license checker named by its full type name (as the brand configuration gives it).
    /// </summary>
    public static class OEMLicenseCheckerFactory
    {
        /// <summary>
        /// Returns a new checker of the license checker type in this assembly whose full name matches,
        /// ignoring case; null when there is none.
        /// </summary>
        public static IOEMLicenseChecker CreateOEMLicenseChecker(string oemCheckerTypeFullName)
        {
            foreach (Type type in typeof(OEMLicenseCheckerFactory).Assembly.GetTypes())
            {
                if (!type.IsAbstract && typeof(IOEMLicenseChecker).IsAssignableFrom(type)
                    && 0 == string.Compare(type.FullName, oemCheckerTypeFullName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return (IOEMLicenseChecker)Activator.CreateInstance(type);
                }
            }

            Logger.Write(string.Format("No OEM checker named '{0}'.", oemCheckerTypeFullName), TraceLevel.Warning);
            return null;
        }
    }
}
