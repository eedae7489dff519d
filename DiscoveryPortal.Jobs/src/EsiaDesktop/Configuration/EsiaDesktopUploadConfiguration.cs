/*
 * Holds the shared settings for desktop uploads as immutable records. The base record supplies
 * defaults and implements the upload settings interface. The generic record adds a read-only
 * collection of native groups whose element type must derive from NativeGroup.
 */
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Native;

namespace DiscoveryPortal.Jobs.EsiaDesktop.Configuration;

public abstract record EsiaDesktopUploadConfiguration<T> : EsiaDesktopUploadConfiguration where T : NativeGroup
{
    public IReadOnlyCollection<T> NativeGroups { get; init; }
}

public abstract record EsiaDesktopUploadConfiguration: JobConfiguration, IEsiaDesktopUploadConfiguration
{
    // 1gb
    public long CompressionPartitionThreshold { get; init; } = c_oneGigabyte;
    public string Notes { get; init; }
    /// <summary>
    /// Defaults to two uploads in parallel when the initializer does not set a value.
    /// </summary>
    public int SimultaneousUploads { get; init; } = 2;
    public Domain.TimeZones.TimeZone TimeZone { get; init; }
    public EsiaDesktopUploadType UploadType { get; init; }

    /// <summary>
    /// 1024 cubed is 1,073,741,824 bytes; the L suffixes make the product long, so it cannot
    /// overflow int arithmetic.
    /// </summary>
    private const long c_oneGigabyte = 1024L * 1024L * 1024L;
}
