/*
 * Folder-retrieval monitor that also exposes the latest progress snapshot, which is null until one
 * has been built.
 */
using Data.Wrangler.API.Interfaces.Monitors;
using Data.Wrangler.API.Status;
using DiscoveryPortal.Domain.DataWrangling.Progress;

namespace DiscoveryPortal.Infrastructure.DataWrangling.Monitors
{
    public interface IRetrievePstFoldersProgressMonitor : IGetFoldersMonitor
    {
        RetrievePstFoldersProgress? Progress { get; }
    }
}
