namespace WALTR.Enums
{
    /// <summary>
    /// What the update window shows.
    /// </summary>
    public enum UpdateWindowState
    {
        Checking,
        DownloadingUpdateInfo,
        NoUpdates,
        UpdateAvailable,
        UpdateAvailableUl,
        UpdateAvailableUlAlreadyUl,
        Downloading,
        Verifying,
        Completed,
        ErrorOccurred
    }
}
