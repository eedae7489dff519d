/*
 * Async enumerator decorator that passes items through from its source and calls a handler when
 * the source reports no more items.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Relativity.TransferApi.Core.Enumeration.Operators
{
	internal sealed class DoOnFinishAsyncEnumerator<T> : IAsyncEnumerator<T>
	{
		private readonly CancellationToken _cancellationToken;
		private readonly Action _onEndHandler;
		private readonly IAsyncEnumerator<T> _source;

		internal DoOnFinishAsyncEnumerator(IAsyncEnumerator<T> source, Action onEndHandler,
			CancellationToken cancellationToken)
		{
			_source = source;
			_onEndHandler = onEndHandler;
			_cancellationToken = cancellationToken;
		}

		public T Current => _source.Current;

		public async ValueTask<bool> MoveNextAsync()
		{
			_cancellationToken.ThrowIfCancellationRequested();
			if (await _source.MoveNextAsync())
			{
				return true;
			}

			// The handler runs inside the MoveNextAsync call that returns false. It does not run
			// at all if the consumer stops early or is cancelled, and it runs again on each
			// further call after the end.
			_onEndHandler();
			return false;
		}

		public ValueTask DisposeAsync()
		{
			return _source.DisposeAsync();
		}
	}
}
