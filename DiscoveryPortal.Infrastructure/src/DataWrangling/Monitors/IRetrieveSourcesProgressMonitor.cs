/*
 * File-retrieval monitor that exposes separate snapshots for retrieval and for enhanced file
 * identification. Each is null until the implementation has built it.
 */
using Data.Wrangler.API.Interfaces.Monitors;
using Data.Wrangler.API.Status;
using DiscoveryPortal.Domain.DataWrangling.Progress;
using DiscoveryProgress = DiscoveryPortal.Domain.DataWrangling.Progress;

namespace DiscoveryPortal.Infrastructure.DataWrangling.Monitors
{
    public interface IRetrieveSourcesProgressMonitor : IRetrieveFilesMonitor
    {
        DiscoveryProgress.EnhancedFileIdentificationProgress? IdentificationProgress { get; }
        DiscoveryProgress.RetrieveSourcesProgress? RetrievalProgress { get; }
    }
}
