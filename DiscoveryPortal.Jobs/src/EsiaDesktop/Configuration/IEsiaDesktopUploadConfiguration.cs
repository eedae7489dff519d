/*
 * Read-only view of the settings that every desktop upload shares.
 */
namespace DiscoveryPortal.Jobs.EsiaDesktop.Configuration;

public interface IEsiaDesktopUploadConfiguration
{
    long CompressionPartitionThreshold { get; }
    string Notes { get; }
    int SimultaneousUploads { get; }
    DiscoveryPortal.Domain.TimeZones.TimeZone TimeZone { get; }
    EsiaDesktopUploadType UploadType { get; }
}
