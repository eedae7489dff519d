/*
 * Yields only the source items for which an asynchronous predicate returns true, looping past
 * rejected items and reporting false once the source runs out.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Relativity.TransferApi.Core.Enumeration.Operators
{
	internal sealed class WhereAsyncEnumerator<T> : IAsyncEnumerator<T>
    {
        private readonly CancellationToken _cancellationToken;
        private readonly Func<T, CancellationToken, ValueTask<bool>> _predicate;
        private readonly IAsyncEnumerator<T> _source;

        internal WhereAsyncEnumerator(IAsyncEnumerator<T> source, Func<T, CancellationToken, ValueTask<bool>> predicate, CancellationToken cancellationToken)
        {
            _source = source;
            _predicate = predicate;
            _cancellationToken = cancellationToken;
        }

        /// <summary>
        /// Current delegates to the source, so it is only meaningful after MoveNextAsync returns
        /// true.
        /// </summary>
        public T Current => _source.Current;

        public async ValueTask<bool> MoveNextAsync()
        {
            while (await _source.MoveNextAsync().ConfigureAwait(false))
            {
                // The token is only handed to the predicate; this loop does not check it itself.
                if (await _predicate(_source.Current, _cancellationToken).ConfigureAwait(false))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Disposing the filter also disposes the source enumerator.
        /// </summary>
        public async ValueTask DisposeAsync() => await _source.DisposeAsync();
    }
}
