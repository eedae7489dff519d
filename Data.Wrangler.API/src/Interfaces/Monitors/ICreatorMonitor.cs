using Data.Wrangler.API.Status;

namespace Data.Wrangler.API.Interfaces.Monitors
{
    /// <summary>
    /// Passed to the create methods; it only fixes the status type to CreatorStatus.
    /// </summary>
    public interface ICreatorMonitor : IProgressMonitor<CreatorStatus>
    {
    }
}
