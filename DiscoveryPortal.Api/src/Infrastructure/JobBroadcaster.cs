/*
 * Relays job lifecycle messages from the message bus to every connected SignalR hub client,
 * converting each job with ApiJobDefinition.Create. The constructor subscribes to changed, deleted
 * and created messages, and Dispose removes those subscriptions. Change and create messages pass
 * through a throttled dispatcher keyed by job id. Jobs that reach a terminal status are also
 * pushed straight to clients. Instance lazily creates one shared broadcaster bound to JobHub's
 * clients and returns it on every later call.
 */
using DiscoveryPortal.Api.Jobs;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Messages;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DiscoveryPortal.Api.Infrastructure
{
	internal class JobBroadcaster : IJobBroadcaster, 
		IMessageListener<JobChanged>,
		IMessageListener<JobDeletedMessage>,
		IMessageListener<JobCreated>,
		IDisposable
	{
		private readonly IHubConnectionContext<dynamic> clients;
		private readonly IMessageBus messageBus;
		private readonly ThrottledActionDispatcher<JobDefinitionId, JobDefinition> updateDispatcher;

		private static JobBroadcaster jobBroadcaster;

		private bool disposedValue;

		public JobBroadcaster(IMessageBus messageBus, IHubConnectionContext<dynamic> clients)
		{
			this.messageBus = messageBus;
			this.clients = clients;
			// The dispatcher is keyed by job id and given DispatchJobChanged as its action,
			// together with the value 1000.
			updateDispatcher = new ThrottledActionDispatcher<JobDefinitionId, JobDefinition>(1000, DispatchJobChanged);
			messageBus.Subscribe<JobChanged>(this);
			messageBus.Subscribe<JobDeletedMessage>(this);
			messageBus.Subscribe<JobCreated>(this);
		}

		public static IJobBroadcaster Instance(IMessageBus messageBus)
		{
			if (jobBroadcaster == null)
			{
				// The first call's message bus is the one used from then on, because later calls
				// return the stored broadcaster and ignore their argument.
				jobBroadcaster = new JobBroadcaster(messageBus, GlobalHost.ConnectionManager.GetHubContext<JobHub>().Clients);
			}
			return jobBroadcaster;
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// A Complete, Fatal, Cancelled or CompletedWithErrors job is broadcast at once, so its
		/// final state does not wait on the dispatcher, and it is also handed to the dispatcher.
		/// Any other status goes only through the dispatcher.
		/// </summary>
		public Task JobChanged(JobDefinition jobDefinition)
		{
			if (IsTerminalStatus(jobDefinition.Status))
			{
				DispatchJobChanged(jobDefinition);
				updateDispatcher.Invoke(jobDefinition.Id, jobDefinition);
				return Task.CompletedTask;
			}

			updateDispatcher.Invoke(jobDefinition.Id, jobDefinition);
			return Task.CompletedTask;
		}

		public Task JobDeleted(JobDefinition jobDefinition)
		{
			return clients.All.jobDeleted(ApiJobDefinition.Create(jobDefinition));
		}

		public Task JobsLoaded(IEnumerable<JobDefinition> jobDefinitions)
		{
			return clients.All.jobsLoaded(jobDefinitions.Select(ApiJobDefinition.Create));
		}

		/// <summary>
		/// The disposedValue flag makes repeated Dispose calls harmless, so unsubscribing happens
		/// at most once.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				if (disposing)
				{
					messageBus.Unsubscribe<JobChanged>(this);
					messageBus.Unsubscribe<JobDeletedMessage>(this);
					messageBus.Unsubscribe<JobCreated>(this);
				}
				disposedValue = true;
			}
		}

		private static bool IsTerminalStatus(JobStatusEnum status)
		{
			return status
				is JobStatusEnum.Complete
				or JobStatusEnum.Fatal
				or JobStatusEnum.Cancelled
				or JobStatusEnum.CompletedWithErrors;
		}

		private void DispatchJobChanged(JobDefinition jobDefinition)
		{
			// The client call is started without being awaited, so this returns before delivery
			// finishes.
			clients.All.jobChanged(ApiJobDefinition.Create(jobDefinition)).ConfigureAwait(false);
		}

		void IMessageListener<JobDeletedMessage>.Handle(JobDeletedMessage message)
		{
			JobDeleted(message.Job).ConfigureAwait(false);
		}

		void IMessageListener<JobChanged>.Handle(JobChanged message)
		{
			JobChanged(message.Job).ConfigureAwait(false);
		}

		/// <summary>
		/// A newly created job is broadcast through the same path as a change, so clients receive
		/// it as a jobChanged event.
		/// </summary>
		public void Handle(JobCreated message)
		{
			JobChanged(message.Job).ConfigureAwait(false);
		}
	}
}
