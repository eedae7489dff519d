// Stand-in for Dasync.Collections (package "AsyncEnumerator", not served): the extension methods
// the callers use (Select, ToAsyncEnumerator, ParallelForEachAsync).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Dasync.Collections
{
    public static class IAsyncEnumerableExtensions
    {
        public static async Task ForEachAsync<T>(this IAsyncEnumerable<T> enumerable, Action<T> action, CancellationToken cancellationToken = default)
        {
            await using IAsyncEnumerator<T> enumerator = enumerable.GetAsyncEnumerator(cancellationToken);
            while (await enumerator.MoveNextAsync().ConfigureAwait(false))
            {
                action(enumerator.Current);
            }
        }

        public static IAsyncEnumerable<TResult> Select<TSource, TResult>(this IAsyncEnumerable<TSource> source, Func<TSource, TResult> selector)
        {
            return new AsyncEnumerable<TResult>(async yield =>
            {
                await using IAsyncEnumerator<TSource> enumerator = source.GetAsyncEnumerator();
                while (await enumerator.MoveNextAsync().ConfigureAwait(false))
                {
                    await yield.ReturnAsync(selector(enumerator.Current)).ConfigureAwait(false);
                }
            });
        }
    }

    public static class EnumeratorExtensions
    {
        /// <summary>
        /// Wraps a synchronous enumerator; with runSynchronously false each MoveNext runs on the
        /// thread pool.
        /// </summary>
        public static IAsyncEnumerator<T> ToAsyncEnumerator<T>(this IEnumerator<T> enumerator, bool runSynchronously = true)
        {
            return new SyncEnumeratorAdapter<T>(enumerator, runSynchronously);
        }

        private sealed class SyncEnumeratorAdapter<T> : IAsyncEnumerator<T>
        {
            private readonly IEnumerator<T> _enumerator;
            private readonly bool _runSynchronously;

            public SyncEnumeratorAdapter(IEnumerator<T> enumerator, bool runSynchronously)
            {
                _enumerator = enumerator ?? throw new ArgumentNullException(nameof(enumerator));
                _runSynchronously = runSynchronously;
            }

            public T Current => _enumerator.Current;

            public ValueTask<bool> MoveNextAsync()
            {
                return _runSynchronously
                    ? new ValueTask<bool>(_enumerator.MoveNext())
                    : new ValueTask<bool>(Task.Run(() => _enumerator.MoveNext()));
            }

            public ValueTask DisposeAsync()
            {
                _enumerator.Dispose();
                return default;
            }
        }
    }

    /// <summary>
    /// Thrown by ParallelForEachAsync with the exceptions of the failed iterations.
    /// </summary>
    public class ParallelForEachException : AggregateException
    {
        public ParallelForEachException(IEnumerable<Exception> innerExceptions)
            : base(innerExceptions)
        {
        }
    }

    public static class ParallelForEachExtensions
    {
        /// <summary>
        /// Runs body for every item, at most maxDegreeOfParallelism at a time (0 or less: no
        /// limit). Stops taking new items after the first failure and throws
        /// ParallelForEachException with every failure once the running ones end.
        /// </summary>
        public static async Task ParallelForEachAsync<T>(this IAsyncEnumerable<T> collection, Func<T, Task> asyncItemAction, int maxDegreeOfParallelism, CancellationToken cancellationToken = default)
        {
            var throttler = new SemaphoreSlim(maxDegreeOfParallelism > 0 ? maxDegreeOfParallelism : int.MaxValue);
            var running = new List<Task>();
            var failures = new List<Exception>();
            object sync = new object();

            await using (IAsyncEnumerator<T> enumerator = collection.GetAsyncEnumerator(cancellationToken))
            {
                while (await enumerator.MoveNextAsync().ConfigureAwait(false))
                {
                    await throttler.WaitAsync(cancellationToken).ConfigureAwait(false);
                    lock (sync)
                    {
                        if (failures.Count > 0)
                        {
                            throttler.Release();
                            break;
                        }
                    }

                    T item = enumerator.Current;
                    running.Add(Task.Run(async () =>
                    {
                        try
                        {
                            await asyncItemAction(item).ConfigureAwait(false);
                        }
                        catch (Exception ex)
                        {
                            lock (sync)
                            {
                                failures.Add(ex);
                            }
                        }
                        finally
                        {
                            throttler.Release();
                        }
                    }));
                }
            }

            await Task.WhenAll(running).ConfigureAwait(false);
            if (failures.Count > 0)
            {
                throw new ParallelForEachException(failures);
            }
        }

        public static Task ParallelForEachAsync<T>(this IAsyncEnumerable<T> collection, Func<T, Task> asyncItemAction, CancellationToken cancellationToken = default)
        {
            return collection.ParallelForEachAsync(asyncItemAction, 0, cancellationToken);
        }
    }
}
