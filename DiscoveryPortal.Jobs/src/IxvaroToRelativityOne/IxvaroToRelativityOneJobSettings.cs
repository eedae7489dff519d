/*
 * Holds the batch size for this job type, which defaults to 1000 when the settings do not give
 * one.
 */
using DiscoveryPortal.Domain.Configuration;
using DiscoveryPortal.Domain.Jobs;

namespace DiscoveryPortal.Jobs.IxvaroToRelativityOne
{
    public record IxvaroToRelativityOneJobSettings : IApplicationSettings
    {
        public int IxvaroBatchSize { get; init; } = 1000;
    }
}
