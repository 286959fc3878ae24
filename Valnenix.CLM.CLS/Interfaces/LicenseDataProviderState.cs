/*
 * Lists licence data provider states: None, Initialising, several failure kinds, Healthy and
 * CLSNotLicensed.
 */
namespace Valnenix.CLM.CLS.Interfaces
{
    public enum LicenseDataProviderState
    {
        None,
        Initialising,
        Missing,
        Inaccessible,
        ChecksumFail,
        EncryptionFail,
        Bad,
        Healthy,
        CLSNotLicensed
    }
}
