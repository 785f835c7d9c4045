/*
 * Network connection states; Unknown is value 0, so a default NetworkState is Unknown.
 */
namespace MobiHybrid.Shared
{
    public enum NetworkState
    {
        Unknown,
        ConnectedWifi,
        ConnectedData,
        Disconnected
    }
}
