/*
 * Walks a remote tree through two channels. A background task puts the starting nodes on the
 * enumeration channel, then takes queued nodes one at a time and hands each to the producer. The
 * producer may add more nodes to the enumeration channel and puts its output on the result
 * channel. GetAsyncEnumerator streams the result channel to the caller while that task runs, then
 * awaits the task so its failures reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core.AsyncPipeline;
using Relativity.TransferApi.Core.Interfaces.Enumeration;
using Relativity.TransferApi.Interfaces.Exceptions;
using Relativity.TransferApi.Interfaces.Exceptions.Authentication;
using Serilog;
using ResourcesP = Relativity.TransferApi.Core.Properties.Resources;

namespace Relativity.TransferApi.Core.Enumeration.Enumerators
{
	internal sealed class RemoteEnumeratorProvider : IAsyncEnumeratorProvider
	{
		private readonly ILogger _logger;
		private readonly IProducer<INode> _nodeProducer;
		private readonly IEnumerationChannelsProvider<INode> _enumerationChannelsProvider;
		/// <summary>
		/// Counts ProduceAsync calls in flight and is only read or changed through Interlocked;
		/// because the loop awaits each call, it is 0 between iterations.
		/// </summary>
		private long _activeJobs;

		/// <summary>
		/// Initializes a new instance of the <see cref="RemoteEnumeratorProvider"/> class.
		/// </summary>
		/// <param name="nodeProducer">Node producer.</param>
		/// <param name="enumerationChannelsProvider">Enumeration channels provider.</param>
		/// <param name="logger">Logger.</param>
		public RemoteEnumeratorProvider(IProducer<INode> nodeProducer, IEnumerationChannelsProvider<INode> enumerationChannelsProvider, ILogger logger)
		{
			_logger = logger;
			_nodeProducer = nodeProducer;
			_enumerationChannelsProvider = enumerationChannelsProvider;
		}

		/// <summary>
		/// Used as the loop's continue condition: true while nothing is being produced and nodes
		/// are still queued. Example: a seed directory with two subdirectories leaves 2 queued
		/// after its ProduceAsync, so the loop goes on; once the queue holds 0, the loop ends.
		/// </summary>
		private bool IsExitLoopConditionMet => Interlocked.Read(ref _activeJobs) == 0 && _enumerationChannelsProvider.EnumerationReader.Count > 0;

		/// <summary>
		/// Start an enumeration operation.
		/// </summary>
		/// <param name="nodesToEnumerate">Nodes to enumerate.</param>
		/// <param name="cancellationToken">Cancellation token.</param>
		/// <returns><see cref="IAsyncEnumerator{T}"/>.</returns>
		public async IAsyncEnumerator<INode> GetAsyncEnumerator(IEnumerable<INode> nodesToEnumerate, CancellationToken cancellationToken)
		{
			// Runs enumeration on the thread pool so results can be yielded while it is still
			// going; if the token is already cancelled, the task never starts and the final await
			// throws.
			var enumeratorTask = Task.Run(
				() => EnumerateAsync(nodesToEnumerate, cancellationToken),
				cancellationToken);
			var tasksEnumerator = _enumerationChannelsProvider.Result
				.ToAsyncEnumerable(cancellationToken)
				.WithCancellation(cancellationToken)
				.GetAsyncEnumerator();
			try
			{
				while (await tasksEnumerator.MoveNextAsync())
				{
					yield return tasksEnumerator.Current;
				}
			}
			finally
			{
				await tasksEnumerator.DisposeAsync();
			}

			// Reached only after the result stream ends, so exceptions rethrown by EnumerateAsync
			// surface here; if the caller stops iterating early, only the finally runs and this
			// await is skipped.
			await enumeratorTask.ConfigureAwait(false);
		}

		private async Task EnumerateAsync(IEnumerable<INode> nodesToEnumerate, CancellationToken cancellationToken)
		{
			try
			{
				await WriteNodesToEnumerateToChannelAsync(nodesToEnumerate, cancellationToken).ConfigureAwait(false);
				// With no starting nodes the loop is skipped, and the finally block still runs.
				if (_enumerationChannelsProvider.EnumerationReader.Count > 0)
				do
				{
					INode nodeToProcess = await _enumerationChannelsProvider.EnumerationReader.ReadAsync(cancellationToken).ConfigureAwait(false);
					Interlocked.Increment(ref _activeJobs);
					await _nodeProducer.ProduceAsync(nodeToProcess, cancellationToken).ConfigureAwait(false);
					Interlocked.Decrement(ref _activeJobs);
				}
				while (IsExitLoopConditionMet);
			}
			catch (OperationCanceledException opCanceledException)
			{
				// Cancellation is logged and swallowed, so this task itself completes normally.
				_logger.Error(opCanceledException, ResourcesP.EnumerationCancelledMessage);
			}
			catch (AuthenticationException)
			{
				throw;
			}
			catch (Exception e)
			{
				string message = string.Format(ResourcesP.UnhandledEnumerationException, e.GetType());
				var exception = new EnumerationException(ResourcesP.FailedToEnumerateRemoteDirectoryException, e);
				_logger.Error(exception, message);
				throw exception;
			}
			finally
			{
				// Runs on success, cancellation and failure alike, so the channels are closed
				// however the loop ends.
				_enumerationChannelsProvider.TryCompleteAll();
			}
		}

		private async Task WriteNodesToEnumerateToChannelAsync(IEnumerable<INode> nodesToEnumerate, CancellationToken cancellationToken)
		{
			foreach (var node in nodesToEnumerate)
			{
				await _enumerationChannelsProvider.EnumerationWriter.WriteAsync(node, cancellationToken).ConfigureAwait(false);
			}
		}
	}
}
