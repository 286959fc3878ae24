namespace Valnenix.CLM.SharedTypes.ClientErrorCodes
{
    /// <summary>
    /// Outcome of a licensing call as reported to the host application. No member is named by the code that uses it.
    /// </summary>
    public enum ClientErrorCode
    {
    }
}
