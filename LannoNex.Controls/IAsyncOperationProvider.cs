namespace LannoNex.Controls
{
    /// <summary>
    /// The worker's side of a background operation (AsyncOperationInfo). Worker code reaches it
    /// through AsyncOperationProgressProvider.
    /// </summary>
    public interface IAsyncOperationProvider
    {
    }
}
