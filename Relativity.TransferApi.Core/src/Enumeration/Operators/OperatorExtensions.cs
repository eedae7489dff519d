using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Relativity.TransferApi.Core.Enumeration.Adapters;
using Relativity.TransferApi.Interfaces.Policies;
using Relativity.TransferApi.Core.Interfaces.Utility;

namespace Relativity.TransferApi.Core.Enumeration.Operators
{
	/// <summary>
	/// Extension methods that chain async enumerator operators. Each call wraps the source, and
	/// disposing the outer enumerator disposes the wrapped ones.
	/// </summary>
	internal static class OperatorExtensions
    {
        /// <summary>
        /// Adds a side-effect action for each iterated item in the sequence.
        /// </summary>
        internal static IAsyncEnumerator<T> OnNext<T>(this IAsyncEnumerator<T> source, System.Action<T> handler, CancellationToken cancellationToken) 
            => new DoOnNextAsyncEnumerator<T>(source, handler, cancellationToken);

        /// <summary>
        /// Filters a sequence of values based on a predicate.
        /// </summary>
        internal static IAsyncEnumerator<T> Where<T>(this IAsyncEnumerator<T> source, System.Func<T, CancellationToken, ValueTask<bool>> predicate, CancellationToken cancellationToken)
            => new WhereAsyncEnumerator<T>(source, predicate, cancellationToken);
        
        /// <summary>
        /// Runs the handler once the sequence is finished.
        /// </summary>
        internal static IAsyncEnumerator<T> OnFinish<T>(this IAsyncEnumerator<T> source, System.Action handler, CancellationToken cancellationToken) 
            => new DoOnFinishAsyncEnumerator<T>(source, handler, cancellationToken);

        /// <summary>
        /// Converts common enumerator into async enumerator.
        /// </summary>
        internal static IAsyncEnumerator<T> ToAsyncEnumerator<T>(this IEnumerator<T> source, CancellationToken token)
            => new AsyncEnumeratorWrapper<T>(source, token);
    }
}
