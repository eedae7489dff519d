using DiscoveryPortal.Domain.Native;

namespace DiscoveryPortal.Jobs.Review.Configuration
{
    /// <summary>
    /// Ixvaro upload over directory groups; adds nothing beyond the base configuration.
    /// </summary>
    public sealed record SimpleIxvaroToReviewConfiguration : ReviewProjectUploadConfiguration<DirectoryGroup>
    {
    }
}
