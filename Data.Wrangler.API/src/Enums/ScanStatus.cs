/*
 * Lifecycle of one scan as stored in ScanParameters.Status.
 */
namespace Data.Wrangler.API.Enums
{
    internal enum ScanStatus
    {
        NotStarted,
        InProgress,
        Completed,
        Cancelled
    }
}
