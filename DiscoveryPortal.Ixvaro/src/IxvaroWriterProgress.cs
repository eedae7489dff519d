/*
 * Counts documents and bytes as each is reported finished, against a DocumentCount fixed at
 * creation, and collects file and error pairs.
 */
namespace DiscoveryPortal.Ixvaro;

public record IxvaroWriterProgress
{
    public bool BatchIsComplete { get; set; }

    public long BytesProcessed { get; private set; }

    public required int DocumentCount { get; init; }

    public int DocumentsProcessed { get; private set; }

    public List<(string File, string Error)> Errors
        = new();

    /// <summary>
    /// A fraction, not a percent: 3 of 4 gives 0.75, and a zero DocumentCount gives NaN or
    /// infinity.
    /// </summary>
    public double PercentComplete => (double)DocumentsProcessed / DocumentCount;

    public void AddCompletedDocument(long documentSize)
    {
        DocumentsProcessed++;
        BytesProcessed += documentSize;
    }
}
