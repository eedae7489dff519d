/*
 * Adapts a synchronous IEnumerator into the Dasync IAsyncEnumerator so callers can await it, and
 * checks the cancellation token before each step. Current and DisposeAsync pass straight through
 * to the adapted enumerator.
 */
namespace Relativity.TransferApi.Core.Enumeration.Adapters;

using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Dasync.Collections;

/// <inheritdoc cref="IAsyncEnumerator{T}" />
/// <summary>
/// Wraps an enumerator so it satisfies the semantics of an <see cref="IAsyncEnumerator{T}" />.
/// </summary>
/// <typeparam name="T">The list item type</typeparam>
internal sealed class AsyncEnumeratorWrapper<T> : IAsyncEnumerator<T>
{
    private readonly IAsyncEnumerator<T> _asyncEnumerator;
    private readonly CancellationToken _cancellationToken;

    public AsyncEnumeratorWrapper(IEnumerator<T> enumerator, CancellationToken cancellationToken)
    {
        _asyncEnumerator = enumerator.ToAsyncEnumerator(true);
        _cancellationToken = cancellationToken;
    }

    public ValueTask<bool> MoveNextAsync()
    {
        // Cancellation ends the sequence quietly: MoveNextAsync reports false instead of throwing,
        // and every later call keeps returning false.
        if (_cancellationToken.IsCancellationRequested)
        {
            return new ValueTask<bool>(false);
        }

        return _asyncEnumerator.MoveNextAsync();
    }

    public T Current => _asyncEnumerator.Current;

    public ValueTask DisposeAsync()
    {
        return _asyncEnumerator.DisposeAsync();
    }
}
