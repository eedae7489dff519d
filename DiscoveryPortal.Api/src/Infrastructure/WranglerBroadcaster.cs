/*
 * Pushes progress of four kinds of data-wrangling jobs to every SignalR client of WranglerHub.
 * Progress arrives in two ways. Bus messages are unwrapped by the explicit Handle methods and sent
 * as they come. A batch of job definitions passed to JobsUpdated is walked on a thread-pool task
 * and routed by runtime type. Each send converts the domain definition into its Api counterpart
 * and calls a named client method on clients.All. Instance caches one broadcaster in a static
 * field, its constructor subscribes it to the bus, and Dispose removes those subscriptions.
 */
using DiscoveryPortal.Api.DataWrangling.Definitions;
using DiscoveryPortal.Domain.DataWrangling;
using DiscoveryPortal.Domain.DataWrangling.Definitions;
using DiscoveryPortal.Domain.Messages;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DiscoveryPortal.Api.Infrastructure
{
    internal class WranglerBroadcaster : IWranglerBroadcaster,
                                       IMessageListener<RetrieveSourcesJobProgress>,
        IMessageListener,
        IMessageListener<EnhancedFileIdentificationJobProgress>,
        IMessageListener<ScanPstJobProgress>,
        IMessageListener<RetrievePstFoldersJobProgress>,
        IDisposable
    {
        /// <summary>
        /// Filled on the first Instance call. Later calls return it unchanged and ignore the
        /// messageBus they pass.
        /// </summary>
        private static WranglerBroadcaster wranglerBroadcaster;
        /// <summary>
        /// Dynamic hub clients, so names such as scanPstProgressChanged are resolved at runtime and
        /// sent as the client-side callback names. Renaming one here changes what clients must
        /// listen for.
        /// </summary>
        private readonly IHubConnectionContext<dynamic> clients;
        private readonly IMessageBus messageBus;
        /// <summary>
        /// Makes Dispose run its unsubscribe step at most once, however many times it is called.
        /// </summary>
        private bool disposedValue;

        /// <summary>
        /// Subscribes this instance for all four progress message types at construction. It stays
        /// registered until Dispose is called.
        /// </summary>
        public WranglerBroadcaster(IMessageBus messageBus, IHubConnectionContext<dynamic> clients)
        {
            this.messageBus = messageBus;
            this.clients = clients;
            messageBus.Subscribe<RetrieveSourcesJobProgress>(this);
            messageBus.Subscribe<EnhancedFileIdentificationJobProgress>(this);
            messageBus.Subscribe<ScanPstJobProgress>(this);
            messageBus.Subscribe<RetrievePstFoldersJobProgress>(this);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The send task is not awaited, so Handle returns at once, and this listener never
        /// observes a failed send.
        /// </summary>
        void IMessageListener<EnhancedFileIdentificationJobProgress>.Handle(EnhancedFileIdentificationJobProgress message)
        {
            EnhancedIdentificationProgressUpdated(message.ProgressDefinition).ConfigureAwait(false);
        }

        void IMessageListener<RetrievePstFoldersJobProgress>.Handle(RetrievePstFoldersJobProgress message)
        {
            RetrievePstFoldersProgressUpdated(message.ProgressDefinition).ConfigureAwait(false);
        }

        void IMessageListener<RetrieveSourcesJobProgress>.Handle(RetrieveSourcesJobProgress message)
        {
            RetrieveSourcesProgressUpdated(message.ProgressDefinition).ConfigureAwait(false);
        }

        void IMessageListener<ScanPstJobProgress>.Handle(ScanPstJobProgress message)
        {
            ScanPstProgressUpdated(message.ProgressDefinition).ConfigureAwait(false);
        }

        /// <summary>
        /// Task.Run moves the enumeration and routing off the caller's thread. The returned task
        /// completes once every definition has been routed, not when the client sends finish,
        /// because DispatchJobUpdated does not await them.
        /// </summary>
        public Task JobsUpdated(IEnumerable<WranglerBaseJobDefinition> jobDefinitions)
        {
            return Task.Run(() => DispatchJobsUpdated(jobDefinitions));
        }

        /// <summary>
        /// Takes WranglerHub's clients from GlobalHost, so sends reach that hub's connections even
        /// though no hub instance is involved.
        /// </summary>
        public static IWranglerBroadcaster Instance(IMessageBus messageBus)
        {
            return wranglerBroadcaster ?? (wranglerBroadcaster = new WranglerBroadcaster(messageBus, GlobalHost.ConnectionManager.GetHubContext<WranglerHub>().Clients));
        }

        /// <summary>
        /// Converts the domain definition with
        /// ApiEnhancedFileIdentificationProgressDefinition.Create before sending it; the sibling
        /// methods below follow the same pattern for their own types.
        /// </summary>
        public Task EnhancedIdentificationProgressUpdated(EnhancedFileIdentificationProgressDefinition enhancedIdentificationProgressDefinition)
        {
            return clients.All.enhancedFileIdentificationProgressChanged(ApiEnhancedFileIdentificationProgressDefinition.Create(enhancedIdentificationProgressDefinition));
        }

        public Task RetrievePstFoldersProgressUpdated(RetrievePstFoldersProgressDefinition retrievePstFoldersProgressDefinition)
        {
            return clients.All.retrievePstFoldersProgressChanged(ApiRetrievePstFoldersProgressDefinition.Create(retrievePstFoldersProgressDefinition));
        }

        public Task RetrieveSourcesProgressUpdated(RetrieveSourcesProgressDefinition retrieveSourcesProgressDefinition)
        {
            return clients.All.retrieveSourcesProgressChanged(ApiRetrieveSourcesProgressDefinition.Create(retrieveSourcesProgressDefinition));
        }

        public Task ScanPstProgressUpdated(ScanPstProgressDefinition scanPstProgressDefinition)
        {
            return clients.All.scanPstProgressChanged(ApiScanPstProgressDefinition.Create(scanPstProgressDefinition));
        }

        /// <summary>
        /// When disposing is false, only the flag is set and the bus subscriptions are left in
        /// place.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    messageBus.Unsubscribe<RetrieveSourcesJobProgress>(this);
                    messageBus.Unsubscribe<EnhancedFileIdentificationJobProgress>(this);
                    messageBus.Unsubscribe<ScanPstJobProgress>(this);
                    messageBus.Unsubscribe<RetrievePstFoldersJobProgress>(this);
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// Runs inside the Task.Run task, so an exception while enumerating, including a null
        /// sequence, surfaces through the task JobsUpdated returned.
        /// </summary>
        private void DispatchJobsUpdated(IEnumerable<WranglerBaseJobDefinition> jobDefinitions)
        {
            foreach (WranglerBaseJobDefinition jobDefinition in jobDefinitions)
            {
                DispatchJobUpdated(jobDefinition);
            }
        }

        /// <summary>
        /// The four type tests are independent ifs, not else-ifs, so a definition matching several
        /// types triggers each matching send, and one matching none is dropped. For example, a
        /// ScanPstProgressDefinition yields one scanPstProgressChanged call.
        /// </summary>
        private void DispatchJobUpdated(WranglerBaseJobDefinition jobDefinition)
        {
            if (jobDefinition is RetrieveSourcesProgressDefinition retrieveSourcesProgressDefinition)
            {
                RetrieveSourcesProgressUpdated(retrieveSourcesProgressDefinition).ConfigureAwait(false);
            }

            if (jobDefinition is EnhancedFileIdentificationProgressDefinition enhancedIdentificationProgressDefinition)
            {
                EnhancedIdentificationProgressUpdated(enhancedIdentificationProgressDefinition).ConfigureAwait(false);
            }

            if (jobDefinition is ScanPstProgressDefinition scanPstProgressDefinition)
            {
                ScanPstProgressUpdated(scanPstProgressDefinition).ConfigureAwait(false);
            }

            if (jobDefinition is RetrievePstFoldersProgressDefinition retrievePstFoldersProgressDefinition)
            {
                RetrievePstFoldersProgressUpdated(retrievePstFoldersProgressDefinition).ConfigureAwait(false);
            }
        }
    }
}
