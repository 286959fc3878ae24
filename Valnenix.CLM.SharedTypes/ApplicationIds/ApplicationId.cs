namespace Valnenix.CLM.SharedTypes.ApplicationIds
{
    /// <summary>
    /// Identifies the calling application to the licensing service. No member is named by the code that uses it.
    /// </summary>
    public enum ApplicationId
    {
    }
}
