namespace WALTR.Enums
{
    /// <summary>
    /// What the update window shows.
    /// </summary>
    public enum UpdateWindowState
    {
        Checking,
        NoUpdates,
        UpdateAvailableUl,
        Downloading,
        Verifying,
        ErrorOccurred
    }
}
