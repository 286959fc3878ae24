using System;

namespace Valnenix.CLM.SharedTypes.Rules
{
    /// <summary>
    /// Licence enforcement flags. Each non-zero member is one bit, in declaration order: the
    /// edition parser maps bit i of a licence's edition value to the i-th non-zero member.
    /// </summary>
    [Flags]
    public enum Enforcements : uint
    {
        None = 0,
        Net = 1u << 0,
        Engines = 1u << 1,
        Icons = 1u << 2,
        Ladybird = 1u << 3,
        FailureCache = 1u << 4,
        Workbench = 1u << 5,
        BRIAN = 1u << 6,
        IsProduction = 1u << 7,
        UsersEditCount = 1u << 8,
        UsersLimited = 1u << 9,
        ProductLimited = 1u << 10,
        SagresSignature = 1u << 11,
        CanChangeMachineName = 1u << 12,
        ErrorLogging = 1u << 13,
        Mailboxes = 1u << 14,
        Servers = 1u << 15,
        Databases = 1u << 16,
        Terabytes = 1u << 17,
        Subscription = 1u << 18,
        CentralLicensingEnforcement = 1u << 19,
        PcExchangeEnforcement = 1u << 20,
        PcSharePointEnforcement = 1u << 21,
        PcEmailEnforcement = 1u << 22,
        ClsSharePointTerabyteEnforcement = 1u << 23,
        ClsServersEnforcement = 1u << 24,
        ClsExchangeServersEnforcement = 1u << 25,
        ClsSharePointEnforcement = 1u << 26,
    }
}
