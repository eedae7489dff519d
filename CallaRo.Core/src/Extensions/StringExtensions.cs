/*
 * Extension form of string.IsNullOrWhiteSpace. A false result tells nullable analysis that the
 * string is non-null.
 */
using System.Diagnostics.CodeAnalysis;

namespace CallaRo.Core.Extensions
{
	internal static class StringExtensions
	{
		public static bool IsNullOrWhiteSpace([NotNullWhen(false)] this string data)
			=> string.IsNullOrWhiteSpace(data);
	}
}
