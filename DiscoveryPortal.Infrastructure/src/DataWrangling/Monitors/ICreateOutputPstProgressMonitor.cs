/*
 * Extends the creator monitor with a readable count of messages written so far.
 */
using Data.Wrangler.API.Interfaces.Monitors;
using Data.Wrangler.API.Status;

namespace DiscoveryPortal.Infrastructure.DataWrangling.Monitors
{
    public interface ICreateOutputPstProgressMonitor : ICreatorMonitor
    {
        int CompletedMessages { get; }
    }
}
