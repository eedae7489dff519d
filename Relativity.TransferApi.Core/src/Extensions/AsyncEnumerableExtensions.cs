/*
 * Splits an async sequence into chunks of up to bufferSize items that share one source enumerator,
 * then flattens them back, yielding every item once and in order. Each chunk must be drained
 * before the next is requested.
 */
namespace Relativity.TransferApi.Core.Extensions
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.CompilerServices;
	using System.Threading.Tasks;

	internal static class AsyncEnumerableExtensions
    {
	    public static async IAsyncEnumerable<T> Buffer<T>(this IAsyncEnumerable<T> source, int bufferSize)
        {
		    await using IAsyncEnumerator<T> sourceEnumerator = source.GetAsyncEnumerator();
		    await using IAsyncEnumerator<IAsyncEnumerable<T>> e = Buffer(sourceEnumerator, bufferSize).GetAsyncEnumerator();
		    while (await e.MoveNextAsync())
		    {
			    IAsyncEnumerable<T> buffer = e.Current;
			    await using IAsyncEnumerator<T> enumerator = buffer.GetAsyncEnumerator();
			    while (await enumerator.MoveNextAsync())
			    {
				    yield return enumerator.Current;
			    }
		    }
	    }

	    private static async IAsyncEnumerable<IAsyncEnumerable<T>> Buffer<T>(IAsyncEnumerator<T> e, int bufferSize)
        {
		    while (await e.MoveNextAsync().ConfigureAwait(false))
			    yield return NextAsync(e, bufferSize);
	    }

	    private static async IAsyncEnumerable<T> NextAsync<T>(IAsyncEnumerator<T> e, int count)
        {
		    // --count is checked before MoveNextAsync so the chunk stops without consuming the
		    // next item; a count of 3 yields three items, and 0 or less still yields one.
		    do
		    {
			    yield return e.Current;
		    }
		    while (--count > 0 && await e.MoveNextAsync().ConfigureAwait(false));
	    }
    }
}
