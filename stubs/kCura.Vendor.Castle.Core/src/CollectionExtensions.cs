// Stand-in for the vendored Castle.Core internal collection helpers (kCura.Vendor.Castle.Core):
// only ForEach, which the metrics collector calls.
using System;
using System.Collections.Generic;

namespace kCura.Vendor.Castle.Core.Internal
{
	public static class CollectionExtensions
	{
		public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
		{
			if (items == null)
			{
				return;
			}

			foreach (var item in items)
			{
				action(item);
			}
		}
	}
}
