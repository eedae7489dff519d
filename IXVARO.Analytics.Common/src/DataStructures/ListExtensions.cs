/*
 * Adds an obsolete list extension that wraps a list, start index and length (default -1) in a
 * ListSubstring.
 */
using System.Collections.Generic;

namespace IXVARO.Analytics.Common.DataStructures
{
	public static class ListExtensions
	{
		[System.Obsolete("Use other functions - there's better ways to do this.")]
		public static IList<T> Substring<T>(this IList<T> self, int index, int length = -1)
		{
			return new ListSubstring<T>(self, index, length);
		}
	}
}
