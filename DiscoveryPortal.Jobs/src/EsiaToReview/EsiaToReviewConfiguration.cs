/*
 * Holds the settings for a job that loads an ESIA export into review, and supplies the values the
 * review upload interfaces need. UploadType is always Esia, and every other property is init-only
 * except the manifest URL, which can still be set after construction.
 */
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Review;
using DiscoveryPortal.Domain.TimeZones;
using DiscoveryPortal.Jobs.Review.Configuration;

namespace DiscoveryPortal.Jobs.EsiaToReview
{
    public sealed record EsiaToReviewConfiguration : JobConfiguration, IReviewProjectUploadConfiguration, IReviewUploadConfiguration
    {
        /// <summary>
        /// The default is 1024 × 1024 × 1024 = 1,073,741,824 bytes (1 GiB), which still fits in int
        /// before it is widened to long.
        /// </summary>
        public long CompressionPartitionThreshold { get; init; } = 1024 * 1024 * 1024;
        public int EsiaExportId { get; init; }
        public int EsiaProjectId { get; init; }
        public string EsiaProjectName { get; init; }
        public int EsiaRecordCount { get; init; }
        public string Notes { get; init; }
        public Project Project { get; init; }
        public int SimultaneousUploads { get; init; } = 2;
        public TimeZone TimeZone { get; init; }
        public string UploadName { get; init; }
        public ReviewUploadType UploadType => ReviewUploadType.Esia;

        public string EsiaExportManifestUrl { get; set; }
        public string CustodianName { get; init; }
    }
}
