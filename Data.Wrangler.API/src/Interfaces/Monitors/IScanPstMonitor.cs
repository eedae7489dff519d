using Data.Wrangler.API.Status;

namespace Data.Wrangler.API.Interfaces.Monitors
{
    /// <summary>
    /// Handed to the scan runner through its ProgressMonitor property.
    /// </summary>
    public interface IScanPstMonitor : IProgressMonitor<ScanPstStatus>
    {
    }
}
