/*
 * Hub that sends every client the current state of all wrangling jobs whenever a connection opens
 * or is restored. It reads the jobs from WranglerManager and passes them to the shared
 * broadcaster.
 */
using DiscoveryPortal.Domain.DataWrangling;
using DiscoveryPortal.Domain.DataWrangling.Definitions;
using DiscoveryPortal.Domain.Messages;
using Microsoft.AspNet.SignalR;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DiscoveryPortal.Api.Infrastructure
{
    public class WranglerHub : Hub
    {
        private readonly IWranglerBroadcaster wranglerBroadcaster;
        private readonly WranglerManager wranglerManager;

        /// <summary>
        /// Routes through WranglerBroadcaster.Instance, so every hub instance SignalR creates
        /// shares the one cached broadcaster and its bus subscriptions.
        /// </summary>
        public WranglerHub(WranglerManager wranglerManager, IMessageBus messageBus) : this(WranglerBroadcaster.Instance(messageBus), wranglerManager)
        {
        }

        private WranglerHub(IWranglerBroadcaster wranglerBroadcaster, WranglerManager wranglerManager)
        {
            this.wranglerBroadcaster = wranglerBroadcaster;
            this.wranglerManager = wranglerManager;
        }

        public override async Task OnConnected()
        {
            await base.OnConnected();
            // Runs after the base handler completes, so the connection is fully registered before
            // jobs are pushed.
            await UpdateJobs();
        }

        public override async Task OnReconnected()
        {
            await base.OnReconnected();
            await UpdateJobs();
        }

        /// <summary>
        /// The broadcaster sends to clients.All rather than the caller alone, so every connected
        /// client receives the full job list each time anyone connects or reconnects.
        /// </summary>
        private async Task UpdateJobs()
        {
            IList<WranglerBaseJobDefinition> all = wranglerManager.GetAllJobs();
            await wranglerBroadcaster.JobsUpdated(all);
        }
    }
}
