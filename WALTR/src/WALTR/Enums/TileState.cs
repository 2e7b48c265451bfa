namespace WALTR.Enums
{
    /// <summary>
    /// What a device tile shows.
    /// </summary>
    public enum TileState
    {
        Normal,
        Preparing,
        Acr,
        Transferring,
        TransferringPaused,
        Success,
        Error,
        OutOfMemory,
        Untrusted,
        Locked
    }
}
