/*
 * Lazy helpers that turn an enumerator back into a sequence and split a sequence into consecutive
 * batches read from one shared enumerator.
 */
using System.Collections.Generic;

namespace Relativity.TransferApi.Core.Enumeration
{
	internal static class EnumeratorExtensions
	{
		internal static IEnumerable<T> ToIEnumerable<T>(this IEnumerator<T> enumerator)
		{
			while (enumerator.MoveNext())
			{
				yield return enumerator.Current;
			}
		}

		internal static IEnumerable<IEnumerable<T>> Batch<T>(this IEnumerable<T> source, int batchSize)
		{
			using var enumerator = source.GetEnumerator();
			while (enumerator.MoveNext())
			{
				yield return YieldBatchItems(enumerator, batchSize);
			}
		}

		private static IEnumerable<T> YieldBatchItems<T>(IEnumerator<T> enumerator, int batchSize)
		{
			do
			{
				yield return enumerator.Current;
			} while (--batchSize > 0 && enumerator.MoveNext());
		}
	}
}
