namespace MobiHybrid.Droid
{
    /// <summary>
    /// The part of the app in front; Back, Reconnect and the overlay act on it.
    /// </summary>
    public enum AppMode
    {
        Login,
        WebUi,
        Scanner,
        Closed,
    }
}
