/*
 * Result of saving review fields; Success holds only for a non-empty path and a positive size.
 */
namespace DiscoveryPortal.Api.Review
{
    public sealed record SaveReviewFieldsResponse
    {
        public string ReviewFieldsFilePath { get; init; }
        public long FileSize { get; init; }
        public bool Success => !string.IsNullOrEmpty(ReviewFieldsFilePath) && (FileSize > 0);
    }
}
