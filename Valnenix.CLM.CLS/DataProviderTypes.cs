/*
 * Names four kinds of data provider that callers can choose between.
 */
namespace Valnenix.CLM.CLS
{
    public enum DataProviderTypes
    {
        IniFile,
        Key,
        NoLicense,
        Remote,
    }
}
