/*
 * Source stage: pulls items from the pull function's async sequence and writes them into a
 * single-reader, single-writer channel that the next stage reads through ReadFromOutputAsync. The
 * sequence is requested in InitAsync or otherwise at start, and the channel is completed whenever
 * writing stops.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Relativity.TransferApi.Core.Interfaces.AsyncPipeline;

namespace Relativity.TransferApi.Core.AsyncPipeline
{
	internal class InitialStage<TIn> : IOutputAsyncStage<TIn>
	{
		private readonly Channel<TIn> _outputChannel;
		private readonly IPullFunction<TIn> _selectorFunction;
		/// <summary>
		/// The pull function is only called while this is still null.
		/// </summary>
		private IAsyncEnumerable<TIn> _asyncEnumerable;

		public InitialStage(IPullFunction<TIn> selectorFunction, int bufferCapacity)
		{
			_selectorFunction = selectorFunction;
			_outputChannel = ChannelExtensions.CreateChannel<TIn>(bufferCapacity, singleReader: true, singleWriter: true);
		}

		public Task InitAsync(CancellationToken token)
		{
			AssignAsyncEnumerable(token);
			return Task.CompletedTask;
		}

		public IAsyncEnumerable<TIn> ReadFromOutputAsync(CancellationToken cancellationToken)
		{
			return _outputChannel.ToAsyncEnumerable(cancellationToken);
		}

		public async Task StartAsync(CancellationToken token)
		{
			try
			{
				await WriteAsync(token).ConfigureAwait(false);
			}
			finally
			{
				// Completing even after failure or cancellation lets the reader's WaitToReadAsync
				// return false instead of waiting forever.
				_outputChannel.Writer.Complete();
			}
		}

		private async Task WriteAsync(CancellationToken token)
		{
			// Covers StartAsync without a prior InitAsync; otherwise the sequence created there,
			// with its token, is reused.
			AssignAsyncEnumerable(token);
			await using var asyncEnumerator = _asyncEnumerable.WithCancellation(token).GetAsyncEnumerator();
			while (await asyncEnumerator.MoveNextAsync())
			{
				var currentValue = asyncEnumerator.Current;
				// With a bounded channel this waits while the buffer is full, so a slow downstream
				// stage throttles pulling.
				await _outputChannel.Writer.WriteAsync(currentValue, token).ConfigureAwait(false);
			}
		}

		private void AssignAsyncEnumerable(CancellationToken token)
		{
			if (_asyncEnumerable == null)
			{
				_asyncEnumerable = _selectorFunction.ExecuteAsync(token);
			}
		}
	}
}
