/*
 * Holds the configurable batch size, which defaults to 1000.
 */
using DiscoveryPortal.Domain.Configuration;

namespace DiscoveryPortal.Jobs.IxvaroToRelativity;

public record IxvaroToRelativityJobSettings : IApplicationSettings
{
    public int IxvaroBatchSize { get; init; } = 1000;
}
