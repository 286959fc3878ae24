/*
 * Holds what an OEM license check needs (parent window, executable directory, license data
 * provider) and hands out one OEM license checker shared by every instance through a static field.
 * The checker is built by a factory from a type name, either the brand's configured name or one
 * the caller gives, and is kept only if its CompatV string occurs in some value of the given
 * encryption dictionary. When creation or that match fails, the field stays null and a
 * LicensingException is thrown. ResetOEMLicenseChecker clears the field so the next request builds
 * again. Static helpers ask an agent checker whether given agent families are licensed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

using Valnenix.BrandConfig;
using Valnenix.CLM.CLS;
using Valnenix.CLM.CLS.Exceptions;
using Valnenix.CLM.CLS.Interfaces;
using Valnenix.CLM.OCA;
using PowerControlsAgents = Valnenix.CLM.SharedTypes.PowerControlsAgents;
using LannoNex.Diagnostics;
using LannoNex.CLM.Core;

namespace Valnenix.OEM.CLM.OEM
{
    public class OEMCheckInformation :
        IOEMCheckInformation
    {
        public static string CheckParamSourceID = "SourceID";
        /// <summary>
        /// Static, so the cached checker is seen by all instances and by the static
        /// VerifyLicenseeCompatibility, which may set it back to null.
        /// </summary>
        private static IOEMLicenseChecker licensee = null;
        private string executableDirectory;
        IWin32Window parentWindow;
        ILicenseDataProvider licenseDataProvider;

        public OEMCheckInformation( IWin32Window parentWindow, string executableDirectory, ILicenseDataProvider licenseDataProvider )
        {
            // Requires a non-empty string, since the last character is indexed; a path like
            // "C:\App" becomes "C:\App\" on Windows, and one already ending in the separator is
            // kept as is.
            if ( executableDirectory[ executableDirectory.Length -1 ] != Path.DirectorySeparatorChar ) {
                executableDirectory = executableDirectory + Path.DirectorySeparatorChar;
            }
            this.executableDirectory = executableDirectory;
            this.parentWindow = parentWindow;
            this.licenseDataProvider = licenseDataProvider;
        }

        public string ExecutableDirectory
        {
            get
            {
                return this.executableDirectory;
            }
        }

        /// <summary>
        /// Drops the cached checker, so the next GetOEMLicensee creates and checks it again.
        /// </summary>
        public void ResetOEMLicenseChecker()
        {
            licensee = null;
        }

        public IOEMLicenseChecker GetOEMLicensee( EncryptionDictionary encryption )
        {
            return this.GetOEMLicenseeChecker( encryption, BrandResourceWrapper.BrandSpecific.OemLicenseCheckToApply );
        }

        public IOEMLicenseChecker GetOEMLicensee( EncryptionDictionary encryption, string oemCheckerTypeFullName )
        {
            return GetOEMLicenseeChecker( encryption, oemCheckerTypeFullName );
        }

        private IOEMLicenseChecker GetOEMLicenseeChecker( EncryptionDictionary encryption, string oemCheckerTypeFullName )
        {
#region Trace
            string methodName = "OEMInformation::GetOEMLicensee";
            Logger.MethodStart( methodName );
#endregion

            try {
                // Builds only when nothing is cached, so a cached checker is returned even when
                // oemCheckerTypeFullName names another type; call ResetOEMLicenseChecker first to
                // switch types.
                if ( null == licensee ) {
                    licensee = OEMLicenseCheckerFactory.CreateOEMLicenseChecker( oemCheckerTypeFullName );
                    if ( null != licensee ) {
                        Logger.Write( "OEM checker instance created." );
                        // Must run after the assignment, because the check reads CompatV from the
                        // static field and clears it on a mismatch.
                        VerifyLicenseeCompatibility( encryption );
                    }
                }
            }
            catch ( Exception e ) {
                Logger.Write( string.Format( "Failed to create the {0} OEM checker. '{1}'", oemCheckerTypeFullName, e.Message ), TraceLevel.Error );
                // Also drops a checker that was assigned before the compatibility check threw, so
                // a half-checked instance is never cached.
                licensee = null;
            }
            finally {
#region Trace
                Logger.MethodEnd( methodName, null != licensee );
#endregion
            }

            // Reached with null when the factory returned null, the factory or the compatibility
            // check threw, or the compatibility check rejected the checker.
            if ( null == licensee ) {
                throw new LicensingException( 11, "OCA Failure" );
            }

            return licensee;
        }

        private bool CheckIfGivenCheckerIsValid( Type type, string oemCheckerTypeFullName )
        {
            // True only for an exact match of the full type name, with case ignored under the
            // invariant culture.
            return ( 0 == string.Compare( type.FullName, oemCheckerTypeFullName, StringComparison.InvariantCultureIgnoreCase ) );
        }

        public IWin32Window ParentWindow
        {
            get { return this.parentWindow; }
        }

        public ILicenseDataProvider LicenseDataProvider
        {
            get { return this.licenseDataProvider; }
        }

        public static bool OEMIncludesPCEXAgents( IOemValidAgentChecker oemValidAgentChecker )
        {
            return oemValidAgentChecker.IsAValidAgentID( PowerControlsAgents.PowerControlsAgent.PCEX );
        }

        public static bool OEMIncludesPCSQLAgents( IOemValidAgentChecker oemValidAgentChecker )
        {
            return oemValidAgentChecker.IsAValidAgentID( PowerControlsAgents.PowerControlsAgent.PCSQL );
        }

        public static bool OEMIncludesPCSPAgents( IOemValidAgentChecker oemValidAgentChecker )
        {
            return oemValidAgentChecker.IsAValidAgentID( PowerControlsAgents.PowerControlsAgent.PCSP );
        }

        public static bool OEMIncludesPCEWAgents( IOemValidAgentChecker oemValidAgentChecker )
        {
            // True as soon as any one PCEW agent ID is valid; the || chain stops asking the
            // checker after the first match.
            if ( oemValidAgentChecker.IsAValidAgentID( PowerControlsAgents.PowerControlsAgent.PCEW_Read )
                || oemValidAgentChecker.IsAValidAgentID( PowerControlsAgents.PowerControlsAgent.PCEW_Write )
                || oemValidAgentChecker.IsAValidAgentID( PowerControlsAgents.PowerControlsAgent.PCEW_Backfill )
                || oemValidAgentChecker.IsAValidAgentID( PowerControlsAgents.PowerControlsAgent.PCEW_Edit )
                || oemValidAgentChecker.IsAValidAgentID( PowerControlsAgents.PowerControlsAgent.PCEW_PageRead )
                || oemValidAgentChecker.IsAValidAgentID( PowerControlsAgents.PowerControlsAgent.PCEW_PageWrite )
                || oemValidAgentChecker.IsAValidAgentID( PowerControlsAgents.PowerControlsAgent.PCEW_PageBackfill )
                || oemValidAgentChecker.IsAValidAgentID( PowerControlsAgents.PowerControlsAgent.PCEW_PageEdit )
                || oemValidAgentChecker.IsAValidAgentID( PowerControlsAgents.PowerControlsAgent.PCEW_IndexRead )
                || oemValidAgentChecker.IsAValidAgentID( PowerControlsAgents.PowerControlsAgent.PCEW_JDBC ) )
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Passes when any dictionary value contains CompatV as a substring, e.g. CompatV "v2"
        /// matches the value "x-v2-y". An empty dictionary always fails. On failure it logs CompatV
        /// and every value, then nulls the static field, which the caller turns into the
        /// LicensingException.
        /// </summary>
        static void VerifyLicenseeCompatibility( EncryptionDictionary encryption )
        {
            foreach ( string value in encryption.Values ) {
                if ( value.Contains( licensee.CompatV ) )
                    return;
            }

            Logger.Write( "OEM checker fails compat." );
            Logger.Write( "  (" + licensee.CompatV + ")." );
            foreach (string value in encryption.Values)
            {
                Logger.Write(" <" + value + ">");
            }
            licensee = null;
        }
    }
}
