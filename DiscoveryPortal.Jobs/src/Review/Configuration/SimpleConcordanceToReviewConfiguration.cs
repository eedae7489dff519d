/*
 * Concordance upload over directory groups, with no settings beyond its base.
 */
using DiscoveryPortal.Domain.Native;

namespace DiscoveryPortal.Jobs.Review.Configuration
{
    public sealed record SimpleConcordanceToReviewConfiguration : ReviewProjectUploadConfiguration<DirectoryGroup>
    {
    }
}
