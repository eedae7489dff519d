
namespace IXVARO.Dps.ForensicImage
{
    /// <summary>
    /// Implementers expose the PST ingestion tool so callers can choose it before extraction
    /// starts.
    /// </summary>
    public interface IForensicImageExtractor
    {
        /// <summary>
        /// Specifies which method to use for expanding a PST file from the image.
        /// </summary>
        PstIngestionTools PstIngestionTool { get; set; }
    }
}
