using System.Collections.Generic;
using System.Threading;
using System.Threading.Channels;

namespace Relativity.TransferApi.Core.AsyncPipeline
{
	internal static class ChannelExtensions
	{
		/// <summary>
		/// Any capacity of zero or less selects an unbounded channel.
		/// </summary>
		public const int BUFFER_UNBOUNDED_CAPACITY = 0;

		/// <summary>
		/// Converts a <see cref="Channel{T}"/> into an <see cref="IAsyncEnumerable{T}"/>.
		/// </summary>
		/// <remarks>
		/// Note: the source <paramref name="channel"/> should not be read from elsewhere.
		/// </remarks>
		/// <typeparam name="T">the type of elements in <paramref name="channel"/>.</typeparam>
		/// <param name="channel">the <see cref="Channel{T}"/> to convert.</param>
		/// <param name="cancellationToken">a cancellation token to observe.</param>
		/// <returns>an <see cref="IAsyncEnumerable{T}"/> that returns the same elements as read from <paramref name="channel"/>.</returns>
		internal static async IAsyncEnumerable<T> ToAsyncEnumerable<T>(
			this Channel<T> channel,
			[System.Runtime.CompilerServices.EnumeratorCancellation]
			CancellationToken cancellationToken)
		{
			var reader = channel.Reader;

			// Drains items already buffered without awaiting.
			while (!cancellationToken.IsCancellationRequested && reader.TryRead(out var result))
			{
				yield return result;
			}

			// WaitToReadAsync returns false once the writer completes and the channel is empty,
			// which ends the enumeration.
			while (!cancellationToken.IsCancellationRequested && await reader.WaitToReadAsync(cancellationToken).ConfigureAwait(false))
			{
				while (!cancellationToken.IsCancellationRequested && reader.TryRead(out var result))
				{
					yield return result;
				}
			}
		}
		
		internal static Channel<T> CreateChannel<T>(int bufferCapacity, bool singleReader = true, bool singleWriter = true)
		{
			if (bufferCapacity <= BUFFER_UNBOUNDED_CAPACITY) 
			{
				return Channel.CreateUnbounded<T>(new UnboundedChannelOptions{SingleWriter = singleWriter, SingleReader = singleReader});
			}
			
			// Wait mode makes a writer await when the buffer is full, so a slow reader throttles
			// its producer instead of losing items.
			return Channel.CreateBounded<T>(new BoundedChannelOptions(bufferCapacity){ SingleWriter = singleWriter, SingleReader = singleReader, FullMode = BoundedChannelFullMode.Wait });
		}
	}
}
