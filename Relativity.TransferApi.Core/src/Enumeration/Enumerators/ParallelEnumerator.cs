/*
 * Walks node trees in parallel and hands the results to one consumer. GetEnumerator queues the
 * start nodes and starts a background producer task, which runs Parallel.ForEach passes over a
 * work queue. Each pass lists child nodes through the factory, and the selector sends each child
 * either to a bounded output collection or back onto the work queue. The consumer reads the output
 * through a generator that rethrows any exception the producer stored in _exception. Disposing the
 * returned enumerator cancels a linked token so producers stop.
 */
namespace Relativity.TransferApi.Core.Enumeration.Enumerators
{
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.ExceptionServices;
	using System.Text;
	using System.Threading;
	using System.Threading.Tasks;
	using DataTransfer.Nodes;
	using Interfaces.Enumeration;
	using Interfaces.Enumeration.Enumerators;
	using Relativity.TransferApi.Interfaces.Exceptions;
	using Serilog;

	/// <inheritdoc cref="IEnumeratorProvider" />
	/// <summary>
	/// Parallel enumerator class.
	/// </summary>
	internal sealed class ParallelEnumerator : IEnumeratorProvider
	{
		/// <summary>
		/// Caps buffered results at 100 nodes; once it is full, producers block in PushResult until
		/// the consumer takes a node or the token is cancelled.
		/// </summary>
		private const int _CONSUMER_QUEUE_BOUNDED_CAPACITY = 100;
		private readonly ILogger _logger;
		private readonly INodeEnumerableFactory _nodeEnumerableFactory;
		private readonly IEnumerationNodeSelector _selector;
		/// <summary>
		/// Written by the producer task and read on the consumer's thread; it stays null when
		/// enumeration ends normally or is cancelled.
		/// </summary>
		private Exception _exception;

		/// <summary>
		/// Initializes a new instance of the <see cref="ParallelEnumerator"/> class.
		/// </summary>
		/// <param name="nodeEnumerableFactory">Node enumerable factory.</param>
		/// <param name="selector">Enumeration node selector.</param>
		/// <param name="logger">Serilog logger.</param>
		public ParallelEnumerator(
			INodeEnumerableFactory nodeEnumerableFactory,
			IEnumerationNodeSelector selector,
			ILogger logger)
		{
			_nodeEnumerableFactory = nodeEnumerableFactory;
			_selector = selector;
			_logger = logger;
		}

		/// <inheritdoc />
		public IEnumerator<INode> GetEnumerator(IEnumerable<INode> nodes, CancellationToken token)
		{
			IEnumerable<INode> enumerableNodes = AssertAndLog(nodes);
			// The producers watch this linked source, so they stop either when the caller cancels
			// or when CancellingEnumerator.Dispose cancels it.
			var consumerCancellation = CancellationTokenSource.CreateLinkedTokenSource(token);
			BlockingCollection<INode> producedNodes = CreateProducers(enumerableNodes, consumerCancellation.Token);

			// This generator method is also responsible for throwing exceptions that are being
			// caught in producer tasks.
			return new CancellingEnumerator(GetEnumeratorForConsumer(producedNodes), consumerCancellation);
		}

		/// <summary>
		/// Adds cancellation to Dispose, which a plain iterator's Dispose would not do.
		/// </summary>
		private sealed class CancellingEnumerator : IEnumerator<INode>
		{
			private readonly IEnumerator<INode> _inner;
			private readonly CancellationTokenSource _cancellation;

			public CancellingEnumerator(IEnumerator<INode> inner, CancellationTokenSource cancellation)
			{
				_inner = inner;
				_cancellation = cancellation;
			}

			public INode Current => _inner.Current;

			object System.Collections.IEnumerator.Current => _inner.Current;

			public bool MoveNext() => _inner.MoveNext();

			public void Reset() => _inner.Reset();

			public void Dispose()
			{
				// Stops producers that would otherwise wait on the full collection.
				_cancellation.Cancel();
				_inner.Dispose();
			}
		}

		private BlockingCollection<INode> CreateProducers(IEnumerable<INode> nodes, CancellationToken token)
		{
			ParallelOptions parallelOptions = ParallelHelper.CreateDefaultOptions(token);
			_logger.Verbose(
				$@"Enumeration is going to be run on max degree of parallelism of {
					parallelOptions.MaxDegreeOfParallelism
				}.");

			var producedNodes = new BlockingCollection<INode>(_CONSUMER_QUEUE_BOUNDED_CAPACITY);
			var nodesToEnumerate = new ConcurrentQueue<INode>();

			Enqueue(nodes, nodesToEnumerate);

			// The task is not awaited, so the rethrow below reaches no caller; the consumer learns
			// of failures only through _exception.
			Task.Run(() =>
			{
				_logger.Verbose($@"Producer task is running - enumeration is started.");

				// This is required because Parallel.ForEach is only capable of taking as many items on begin as MaxDegreeOfParallelism indicates.
				// The rest of the items are being enqueued as soon as one of the producing threads are ready to take the next item.
				// The outer while cycle makes sure that we spawn Parallel.ForEach as many times as needed until we run out of the nodes mark to be enumerated.
				try
				{
					// The queue's enumerator is a snapshot, and each body dequeues from the head
					// instead of using its item. For example, pass one dequeues the root and
					// enqueues three subdirectories, then pass two runs three bodies.
					while (nodesToEnumerate.Any())
					{
						Parallel.ForEach(nodesToEnumerate, parallelOptions, (_, __, ___) => EnumerateNode(producedNodes, nodesToEnumerate, token));
					}
				}
				catch (OperationCanceledException e)
				{
					_logger.Error(e, "Enumeration was cancelled by the client via cancellation token.");
				}
				catch (Exception ex)
				{
					_exception = ex;
					_logger.Error(ex, "Exception occurred during enumeration.");
					throw;
				}
				finally
				{
					// Runs on every exit path; without it GetConsumingEnumerable would wait
					// forever for more nodes.
					producedNodes.CompleteAdding();
					_logger.Verbose($@"Producer task finished - enumeration is completed. Nodes left to enumerate = {
						nodesToEnumerate.Count}.");
				}
			});
			return producedNodes;
		}

		private IEnumerator<INode> GetEnumeratorForConsumer(BlockingCollection<INode> producedNodes)
		{
			// The check runs before each yield, so a stored failure is raised ahead of any nodes
			// still buffered.
			foreach (INode producedNode in producedNodes.GetConsumingEnumerable())
			{
				ThrowCaughtExceptionToConsumer();
				yield return producedNode;
			}

			// Catches a failure stored after the last node was taken, or one that came before any
			// node was produced.
			ThrowCaughtExceptionToConsumer();
		}

		private void ThrowCaughtExceptionToConsumer()
		{
			if (_exception == null)
			{
				return;
			}

			Exception exception = AdaptException();
			ExceptionDispatchInfo.Capture(exception).Throw();
		}

		private Exception AdaptException()
		{
			// Parallel.ForEach reports body failures as an AggregateException, which gets
			// unwrapped. Any other exception is wrapped as it is.
			return _exception switch
			{
				AggregateException aggregateException => UnwrapAggregateException(aggregateException),
				_ => CreateEnumerationException(_exception)
			};
		}

		private static Exception UnwrapAggregateException(AggregateException aggregateException)
		{
			IEnumerable<Exception> exceptions = aggregateException.Flatten().InnerExceptions;
			// With zero inner exceptions the aggregate itself is wrapped. One inner exception is
			// wrapped alone. For several, duplicate messages are dropped, so two workers failing
			// with the same message give a one-line message.
			switch (exceptions.Count())
			{
				case 0: return CreateEnumerationException(aggregateException);
				case 1: return CreateEnumerationException(exceptions.ElementAt(0));
				default:
				{
					var stringBuilder = new StringBuilder();
					foreach (string distinctMessage in exceptions.Select(x => x.Message).Distinct())
					{
						stringBuilder.AppendLine(distinctMessage);
					}

					return new EnumerationException(stringBuilder.ToString(), aggregateException);
				}
			}
		}

		private static EnumerationException CreateEnumerationException(Exception exception)
		{
			return new EnumerationException(exception.Message, exception);
		}

		private void EnumerateNode(BlockingCollection<INode> producedNodes, ConcurrentQueue<INode> nodesToEnumerate,
			CancellationToken token)
		{
			// An empty queue here only logs a warning; the body does no work.
			if (!nodesToEnumerate.TryDequeue(out INode nodeToEnumerate))
			{
				_logger.Warning($@"Failed to acquire node to enumerate. Nodes left to enumerate = {nodesToEnumerate.Count}");
				return;
			}

			IEnumerable<INode> enumeratedNodes = Enumerate(nodeToEnumerate, token);
			HandleEnumeratedNodes(producedNodes, nodesToEnumerate, enumeratedNodes, token);
		}

		private IEnumerable<INode> Enumerate(INode node, CancellationToken token)
		{
			return _nodeEnumerableFactory.Create(node, token);
		}

		private void HandleEnumeratedNodes(BlockingCollection<INode> producedNodes,
			ConcurrentQueue<INode> nodesToEnumerate, IEnumerable<INode> enumeratedNodes, CancellationToken token)
		{
			// The result check comes first, so a node taken as a result is never also queued for
			// enumeration. A node that neither check accepts is dropped.
			foreach (INode enumeratedNode in enumeratedNodes)
			{
				bool added = _selector.AddToResult(enumeratedNode);
				if (added)
				{
					PushResult(producedNodes, enumeratedNode, token);
					continue;
				}

				added = _selector.AddToEnumerate(enumeratedNode);
				if (added)
				{
					PushToEnumerate(nodesToEnumerate, enumeratedNode);
				}
			}
		}

		private static void PushToEnumerate(ConcurrentQueue<INode> nodesToEnumerate, INode enumeratedNode)
		{
			nodesToEnumerate.Enqueue(enumeratedNode as IDirectory);
		}

		private static void PushResult(BlockingCollection<INode> producedNodes, INode enumeratedNode, CancellationToken token)
		{
			// Blocks while the collection is full. On cancellation it throws
			// OperationCanceledException, which ends the producer through the cancellation
			// handler.
			producedNodes.Add(enumeratedNode, token);
		}

		private static void Enqueue(IEnumerable<INode> nodes, ConcurrentQueue<INode> nodesToEnumerate)
		{
			foreach (INode item in nodes)
			{
				nodesToEnumerate.Enqueue(item);
			}
		}

		private IEnumerable<INode> AssertAndLog(IEnumerable<INode> nodes)
		{
			Assertions.RequireNonNull(nodes, nameof(nodes));

			// Count() walks the sequence once here, and Enqueue walks it again.
			_logger.Verbose($@"Enumeration of {nodes.Count()} elements requested.");
			return nodes;
		}
	}
}
