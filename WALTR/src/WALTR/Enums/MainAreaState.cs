namespace WALTR.Enums
{
    /// <summary>
    /// The screen that the main window shows.
    /// </summary>
    public enum MainAreaState
    {
        Normal,
        Welcome,
        WhatsNew,
        Activate,
        TrialStatus,
        LimitReached
    }
}
