/*
 * Reports progress through a start call, status updates and a completed status.
 */
namespace Data.Wrangler.API.Interfaces.Monitors
{
    /// <summary>
    /// TStatus is contravariant, so a monitor typed for a base status type can accept derived
    /// statuses.
    /// </summary>
    public interface IProgressMonitor<in TStatus>
    {
        void SetCompletedStatus(TStatus status);

        void Started();

        void UpdateStatus(TStatus status);
    }
}
