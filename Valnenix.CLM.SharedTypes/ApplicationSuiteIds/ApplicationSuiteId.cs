namespace Valnenix.CLM.SharedTypes.ApplicationSuiteIds
{
    /// <summary>
    /// Identifies the application suite of the calling application. No member is named by the code that uses it.
    /// </summary>
    public enum ApplicationSuiteId
    {
    }
}
