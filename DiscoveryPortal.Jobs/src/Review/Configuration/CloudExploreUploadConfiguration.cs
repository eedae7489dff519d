/*
 * Extends the review upload settings for file groups with a case name.
 */
using DiscoveryPortal.Domain.Native;

namespace DiscoveryPortal.Jobs.Review.Configuration
{
    public sealed record CloudExploreUploadConfiguration : ReviewUploadConfiguration<FileGroup>
    {
        public string CaseName { get; init; }
    }
}
