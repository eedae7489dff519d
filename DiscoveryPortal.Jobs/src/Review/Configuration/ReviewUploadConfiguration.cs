/*
 * Base records for review upload jobs. The non-generic record carries the shared settings and
 * their defaults. The generic record adds native groups of a chosen NativeGroup type.
 */
using System.Collections.Generic;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Native;
using DiscoveryPortal.Domain.TimeZones;

namespace DiscoveryPortal.Jobs.Review.Configuration
{
    public abstract record ReviewUploadConfiguration<T> : ReviewUploadConfiguration
        where T : NativeGroup
    {
        public IReadOnlyCollection<T> NativeGroups { get; init; }
    }

    public abstract record ReviewUploadConfiguration : JobConfiguration, IReviewUploadConfiguration
    {
        public long CompressionPartitionThreshold { get; init; }
        public string Notes { get; init; }
        public int SimultaneousUploads { get; init; }
        public TimeZone TimeZone { get; init; }
        public ReviewUploadType UploadType { get; init; }
        public string PasswordFile { get; init; }

        protected ReviewUploadConfiguration()
        {
            // The default is 1024³ = 1,073,741,824 bytes (1 GiB). Init setters in an object
            // initializer run after this constructor, so they override these defaults.
            CompressionPartitionThreshold = 1024L * 1024L * 1024L;
            SimultaneousUploads = 2;
        }
    }
}
