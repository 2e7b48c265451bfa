namespace Activation
{
    /// <summary>
    /// Why an update check or download failed.
    /// </summary>
    public enum ErrorDetails
    {
        FailNoConnection,
        FailDownloadError,
        FailInvalidFeed
    }
}
