namespace MobiHybrid.Droid
{
    /// <summary>
    /// The timers CustomTimers keeps, one of each at a time.
    /// </summary>
    public enum TimerType
    {
        WebUiLoad,
        LoadingOverlayHide,
    }
}
