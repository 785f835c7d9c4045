/*
 * Scanner window stages; Closed is value 0 and so the default.
 */
namespace MobiHybrid.Shared
{
    public enum ScannerWindowStartupState
    {
        Closed,
        Opening,
        Open,
        Closing,
        ShowingResults
    }
}
