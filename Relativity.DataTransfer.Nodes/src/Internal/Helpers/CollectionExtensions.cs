// ReSharper disable once CheckNamespace
namespace Relativity.DataTransfer.Nodes.Internal.Helpers
{
	using System;
	using System.Collections.Generic;

	internal static class CollectionExtensions
	{
		/// <summary>
		/// Runs the action on each item in order; a null sequence does nothing instead of throwing.
		/// </summary>
		internal static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
		{
			if (items == null) return;

			foreach (T item in items) action(item);
		}
	}
}
