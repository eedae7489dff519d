// Stand-in for Dasync.Collections (package "AsyncEnumerator", not served): an async sequence
// written as a producer function that hands each item over with "yield.ReturnAsync(item)".
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Dasync.Collections
{
    /// <summary>
    /// An async sequence whose items come from a producer function. Each enumeration runs the
    /// function anew; the function pauses at each ReturnAsync until the consumer asks for the next
    /// item.
    /// </summary>
    public class AsyncEnumerable<T> : IAsyncEnumerable<T>
    {
        private readonly Func<AsyncEnumerator<T>.Yield, Task> _enumerationFunction;

        public AsyncEnumerable(Func<AsyncEnumerator<T>.Yield, Task> enumerationFunction)
        {
            _enumerationFunction = enumerationFunction ?? throw new ArgumentNullException(nameof(enumerationFunction));
        }

        public IAsyncEnumerator<T> GetAsyncEnumerator(CancellationToken cancellationToken = default)
        {
            return new AsyncEnumerator<T>(_enumerationFunction, cancellationToken);
        }
    }

    /// <summary>
    /// Thrown inside the producer to end it early (Yield.Break, or the consumer disposed the
    /// enumerator before the end).
    /// </summary>
    public sealed class AsyncEnumerationCanceledException : OperationCanceledException
    {
    }

    public sealed class AsyncEnumerator<T> : IAsyncEnumerator<T>
    {
        private readonly Func<Yield, Task> _enumerationFunction;
        private readonly CancellationToken _cancellationToken;
        private TaskCompletionSource<bool> _moveNext;
        private TaskCompletionSource<bool> _resume;
        private Task _producer;
        private bool _finished;

        internal AsyncEnumerator(Func<Yield, Task> enumerationFunction, CancellationToken cancellationToken)
        {
            _enumerationFunction = enumerationFunction;
            _cancellationToken = cancellationToken;
        }

        public T Current { get; private set; }

        public ValueTask<bool> MoveNextAsync()
        {
            if (_finished)
            {
                return new ValueTask<bool>(false);
            }

            _cancellationToken.ThrowIfCancellationRequested();
            var moveNext = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            _moveNext = moveNext;
            if (_producer == null)
            {
                _producer = RunAsync();
            }
            else
            {
                TaskCompletionSource<bool> resume = _resume;
                _resume = null;
                resume.SetResult(true);
            }

            return new ValueTask<bool>(moveNext.Task);
        }

        public async ValueTask DisposeAsync()
        {
            if (_producer == null || _finished)
            {
                _finished = true;
                return;
            }

            // The producer waits in ReturnAsync: end it there.
            _moveNext = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            _resume?.TrySetException(new AsyncEnumerationCanceledException());
            await _producer.ConfigureAwait(false);
        }

        private async Task RunAsync()
        {
            await Task.Yield();
            try
            {
                await _enumerationFunction(new Yield(this)).ConfigureAwait(false);
                _finished = true;
                _moveNext.TrySetResult(false);
            }
            catch (AsyncEnumerationCanceledException)
            {
                _finished = true;
                _moveNext.TrySetResult(false);
            }
            catch (Exception ex)
            {
                _finished = true;
                _moveNext.TrySetException(ex);
            }
        }

        private Task OnYieldAsync(T item)
        {
            Current = item;
            var resume = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            _resume = resume;
            _moveNext.SetResult(true);
            return resume.Task;
        }

        /// <summary>
        /// Handed to the producer function: ReturnAsync passes one item to the consumer.
        /// </summary>
        public sealed class Yield
        {
            private readonly AsyncEnumerator<T> _owner;

            internal Yield(AsyncEnumerator<T> owner)
            {
                _owner = owner;
            }

            public Task ReturnAsync(T item)
            {
                return _owner.OnYieldAsync(item);
            }

            public void Break()
            {
                throw new AsyncEnumerationCanceledException();
            }
        }
    }
}
