/*
 * Immutable, serializable value that identifies a client application by suite id, application id,
 * terminal services session id, name, version and combined name and version. The constructor sets
 * all six fields, and the properties only read them back. Two properties are derived: one from the
 * version string and one from the combined name. A default-constructed instance has null strings.
 */
using System;
using Valnenix.CLM.CLS;
using LannoNex.Diagnostics;
using Valnenix.CLM.SharedTypes.ApplicationSuiteIds;
using Valnenix.CLM.SharedTypes.ApplicationIds;
using ApplicationId = Valnenix.CLM.SharedTypes.ApplicationIds.ApplicationId;


namespace Valnenix.CLM.CLS
{
    [Serializable]
    public struct ClientIdentifier
    {
        private ApplicationSuiteId applicationSuiteId;
        private ApplicationId applicationId;
        /// <summary>
        /// Stored as given, with no range check.
        /// </summary>
        private int terminalServicesSessionId;
        private string applicationName;
        private string applicationVersion;
        private string applicationNameAndVersion;

        public ClientIdentifier(ApplicationSuiteId applicationSuiteId,
                                ApplicationId applicationId,
                                int terminalServicesSessionId,
                                string applicationName,
                                string applicationVersion,
                                string applicationNameAndVersion)
        {
            this.applicationSuiteId = applicationSuiteId;
            this.applicationId = applicationId;
            this.terminalServicesSessionId = terminalServicesSessionId;
            this.applicationName = applicationName;
            this.applicationVersion = applicationVersion;
            this.applicationNameAndVersion = applicationNameAndVersion;
        }

        public ApplicationSuiteId ApplicationSuiteId
        {
            get { return applicationSuiteId; }
        }

        //studio version scanner expects 5.2.x applications to return results in an older format
        public bool ObjectAdaptationRequired
        {
            // Matches "5.2" anywhere in the version, so "5.2.7" gives true and "6.0.1" gives
            // false.
            get
            {
                // A null version, as in a default instance, counts as no adaptation.
                if (applicationVersion == null) return false;
                return -1 != applicationVersion.IndexOf("5.2");
            }
        }

        public ApplicationId ApplicationId
        {
            get { return applicationId; }
        }

        public int TerminalServicesSessionId
        {
            get { return terminalServicesSessionId; }
        }

        public string ApplicationName
        {
            get { return applicationName; }
        }

        public string ApplicationVersion
        {
            get { return applicationVersion; }
        }

        public string ApplicationNameAndVersion
        {
            get { return applicationNameAndVersion; }
        }

        /// <summary>
        /// Removes the trademark and registered signs, so "Suite® 5.2™" becomes "Suite 5.2".
        /// </summary>
        public string UndecoratedApplicationNameAndVersion
        {
            // Replace is called on the field directly, so a null combined name, such as in a
            // default instance, raises NullReferenceException here.
            get { return applicationNameAndVersion.Replace("™", "").Replace("®", ""); }
        }
    }
}
