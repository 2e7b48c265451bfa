namespace WALTR.Enums
{
    /// <summary>
    /// What the auto-upgrade popup shows after an activation change; None keeps it closed.
    /// </summary>
    public enum InAppFlowState
    {
        None,
        AppUpdateDownloading,
        ActivationFailed
    }
}
