/*
 * Scanner run states; Paused is value 0, so it is the default.
 */
namespace MobiHybrid.Shared
{
    public enum ScannerState
    {
        Paused,
        Active
    }
}
