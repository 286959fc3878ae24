/*
 * Declares the licensing operations a COM client calls through one IUnknown interface: setup,
 * licence and request dialogs, counting online mailboxes against a limit, grace-period, expiry,
 * edition and agent queries, activation, and HASP key and licence-file checks. Every member that
 * returns a ClientErrorCode also takes the client's window handle, while AddFlags, AddStrings and
 * the mailbox ID members return nothing.
 */
using System;
using System.Runtime.InteropServices;
using Valnenix.CLM.SharedTypes.ApplicationIds;
using ApplicationId = Valnenix.CLM.SharedTypes.ApplicationIds.ApplicationId;
using Valnenix.CLM.SharedTypes.ApplicationSuiteIds;
using Valnenix.CLM.SharedTypes.ClientErrorCodes;
using Valnenix.CLM.SharedTypes.PowerControlsAgents;
using Valnenix.CLM.SharedTypes.Rules;

namespace Valnenix.CLM.CLS.Interfaces
{
    /// <summary>
    /// An IUnknown COM interface: the member order fixes the vtable layout. Reordering or inserting
    /// members breaks compiled COM clients.
    /// </summary>
    [InterfaceType( ComInterfaceType.InterfaceIsIUnknown )]
    public interface IClmComLicensing : System.IDisposable
    {
        /// <summary>
        /// parentWindow, here and in the later calls, is a native window handle passed through COM.
        /// Most calls report their outcome as a ClientErrorCode and return values through out
        /// parameters.
        /// </summary>
        ClientErrorCode Initialize( ApplicationSuiteId applicationSuiteId, ApplicationId applicationId, int terminalServicesId, string identity,
                                             string version, string productNameLong, IntPtr parentWindow, string executableDirectoryPath, string serverInfo );

        /// <summary>
        /// Unlike the ClientErrorCode members, this one reports success as a bool and returns the
        /// agent state and whether the licence changed through separate out parameters.
        /// </summary>
        bool ShowLicenseDialog( IntPtr parentWindow, out ClientErrorCode oasAgentStateOnExit, out bool licenseHasChanged );

        bool ShowRequestLicenseDialog( IntPtr parentWindow );
        void AddFlags(string key, Enforcements flags);
        /// <summary>
        /// Mailbox GUIDs are added one at a time, and the only member here that removes them is
        /// ClearOnlineMailboxIds, which takes no argument.
        /// </summary>
        void AddOnlineMailboxId( Guid mailboxId );
        void ClearOnlineMailboxIds();

        /// <summary>
        /// One call returns four values: whether enforcement is on, the licence maximum, the
        /// licences in use and the mailboxes left unlicensed.
        /// </summary>
        ClientErrorCode CheckOnlineMailboxLimit( IntPtr parentWindow, out bool isEnforcementActivated,
                                                             out int maxMailboxesForLicense, out int currentUsedLicenses, out int numberOfUnlicensedMailboxes);

        ClientErrorCode RegisterOnlineMailboxes(IntPtr parentWindow, out int maxMailboxesForLicense, out int currentUsedLicenses );

        ClientErrorCode GetGracePeriodStartDateAsString( IntPtr parentWindow, out string startDateString );

        ClientErrorCode GetGracePeriodTotalLength( IntPtr parentWindow, out int gracePeriodTotalLength );

        /// <summary>
        /// The remaining count is a double, so it can hold part of a day.
        /// </summary>
        ClientErrorCode GetGracePeriodRemainingDaysCount( IntPtr parentWindow, out double gracePeriodRemainingDaysCount );

        ClientErrorCode GetGracePeriodStatus( IntPtr parentWindow );

        /// <summary>
        /// Returns length, remaining days and start date together, with the same types as the three
        /// separate grace-period getters.
        /// </summary>
        ClientErrorCode GetGracePeriodFullInformation( IntPtr parentWindow, out int gracePeriodLength, out double remainingGracePeriod,
                                           out string startDateString );

        ClientErrorCode CheckIfLicenseIsOnline( IntPtr parentWindow, out bool enforced );

        ClientErrorCode FreeTrialModeCheck( IntPtr parentWindow, out bool isFreeTrial );

        ClientErrorCode GeneralLicenseCheck( IntPtr parentWindow );

        ClientErrorCode GetAgentNameByKey( IntPtr parentWindow, PowerControlsAgent agentKey, out string agentName );

        ClientErrorCode CheckAgentKey( IntPtr parentWindow, PowerControlsAgent agent);

        ClientErrorCode GetProductEdition( IntPtr parentWindow, out string edition );

        ClientErrorCode GetMailboxLimit( IntPtr parentWindow, out int mailboxLimit, out bool enforced );

        /// <summary>
        /// The date comes back as a long rather than a DateTime, and noExpiration flags a licence
        /// with no end date.
        /// </summary>
        ClientErrorCode GetExpirationDate( IntPtr parentWindow, out long expirationDate, out bool noExpiration );

        ClientErrorCode GetDaysRemaining( IntPtr parentWindow, out double daysRemaining, out bool unlimited, out bool defaultLicense);

        ClientErrorCode ActivateLicense( IntPtr parentWindow, bool displayConfirmationDialog );

        ClientErrorCode CheckExchangeServerName( IntPtr parentWindow, string serverName);

        /// <summary>
        /// readFromHasp chooses whether the ID comes from the key, and the bool result is the
        /// success signal.
        /// </summary>
        bool GetHaspKeyId( bool readFromHasp, out string id );

        bool IsExchangeQuotaLicensingEnabled();

        bool IsConnectedToServer();

        bool GetLicenseStringFromRegistry( out string licenseString );

        bool TestLicenseFile( string filePath );

        ClientErrorCode CheckOnlineActivation( IntPtr parentWindow );

        void AddStrings(string key, string value);

        /// <summary>
        /// Text explaining a rejected OEM path comes back in errorMessage, alongside the error
        /// code.
        /// </summary>
        ClientErrorCode IsAValidOEMPath( IntPtr parentWindow, string sourcePath, out string errorMessage );

        bool ShouldBuyNowButtonBeVisible();

        bool ShouldRequestLicenseButtonBeVisible();

        /// <summary>
        /// Declared separately from the Dispose inherited from IDisposable.
        /// </summary>
        void Cleanup();
    }

}
