/*
 * Holds file-identification progress for the job status display and derives a files-per-second
 * throughput from the identified count and elapsed time.
 */
namespace DiscoveryPortal.Domain.DataWrangling.Definitions;

/// <summary>
/// Special information from identify used to control the job status (progress) display
/// </summary>
public sealed record EnhancedFileIdentificationProgressDefinition : WranglerBaseJobDefinition
{
    public int FilesIdentified { get; init; } = 0;

    /// <summary>
    /// Divides as double, so 300 files over 60 seconds gives 5.0; zero elapsed time returns 0
    /// instead of infinity or NaN.
    /// </summary>
    public double FilesIdentifiedThroughput
    {
        get
        {
            if (IdentificationElapsedTime != TimeSpan.Zero)
            {
                return FilesIdentified / IdentificationElapsedTime.TotalSeconds;
            }
            else
            {
                return 0d;
            }
        }
    }
    /// <summary>
    /// Settable after construction, unlike the init-only completion flag.
    /// </summary>
    public bool IdentificationCancelled { get; set; } = false;
    public bool IdentificationComplete { get; init; } = false;
    public TimeSpan IdentificationElapsedTime
    {
        get; set;
    } = TimeSpan.Zero;

    public TimeSpan IdentificationTimeRemaining
    { get; set; } = TimeSpan.Zero;

    public string IdentificationTimeRemainingString
    { get; set; } = string.Empty;
}
