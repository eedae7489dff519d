/*
 * Load-file upload over file groups that adds a DAT field mapping, settable after construction.
 */
using DiscoveryPortal.Domain.Native;

namespace DiscoveryPortal.Jobs.Review.Configuration
{
    public sealed record SelfServiceLoadFileToReviewUploadConfiguration : ReviewProjectUploadConfiguration<FileGroup>
    {
        public DatToReviewFieldMappingConfiguration FieldMappingConfiguration { get; set; }
    }
}
