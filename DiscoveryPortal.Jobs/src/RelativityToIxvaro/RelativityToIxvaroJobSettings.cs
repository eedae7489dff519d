using DiscoveryPortal.Domain.Configuration;

namespace DiscoveryPortal.Jobs.RelativityToIxvaro
{
    /// <summary>
    /// Application wide settings externalized from code and placed in app configuration.
    /// </summary>
    public record RelativityToIxvaroJobSettings : IApplicationSettings
    {
        /// <summary>
        /// Controls the batch size used integrally for an entire transformation run. Batch sizes
        /// apply to all reads and writes.
        /// </summary>
        public int RelativityBatchSize { get; init; } = 1000;
    }
}
