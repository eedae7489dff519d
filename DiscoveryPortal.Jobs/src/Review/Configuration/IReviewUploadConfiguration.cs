/*
 * Read-only view of the settings that every review upload shares: partitioning, notes,
 * parallelism, time zone and upload type.
 */
namespace DiscoveryPortal.Jobs.Review.Configuration;

public interface IReviewUploadConfiguration
{
    long CompressionPartitionThreshold { get; }
    string Notes { get; }
    int SimultaneousUploads { get; }
    DiscoveryPortal.Domain.TimeZones.TimeZone TimeZone { get; }
    ReviewUploadType UploadType { get; }
}
