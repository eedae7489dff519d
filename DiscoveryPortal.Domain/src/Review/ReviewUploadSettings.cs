/*
 * Application settings for review uploads: the FTP upload retry count, compression partition
 * threshold and FTP read timeout, each nullable.
 */
using DiscoveryPortal.Domain.Configuration;

namespace DiscoveryPortal.Domain.Review
{
    public sealed record ReviewUploadSettings : IApplicationSettings
    {
        public int? MaxFtpUploadTrys { get; init; }
        public int? CompressionPartitionThreshold { get; init; }
        public int? FtpReadTimeout { get; init; }
    }
}
