/*
 * Async enumerator decorator that hands each item to a callback just before the consumer receives
 * it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Relativity.TransferApi.Core.Enumeration.Operators
{
	internal sealed class DoOnNextAsyncEnumerator<T> : IAsyncEnumerator<T>
	{
		private readonly CancellationToken _cancellationToken;
		private readonly Action<T> _handler;
		private readonly IAsyncEnumerator<T> _source;

		internal DoOnNextAsyncEnumerator(IAsyncEnumerator<T> source, Action<T> handler,
			CancellationToken cancellationToken)
		{
			_source = source;
			_handler = handler;
			_cancellationToken = cancellationToken;
		}

		public T Current => _source.Current;

		public async ValueTask<bool> MoveNextAsync()
		{
			// A cancelled token throws before the source is advanced.
			_cancellationToken.ThrowIfCancellationRequested();
			if (await _source.MoveNextAsync())
			{
				// The handler runs before true is returned, so an exception from it surfaces from
				// MoveNextAsync and the consumer never sees that item.
				_handler(_source.Current);
				return true;
			}

			return false;
		}

		public ValueTask DisposeAsync()
		{
			return _source.DisposeAsync();
		}
	}
}
