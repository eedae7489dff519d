/*
 * Null-tolerant prefix and last-segment helpers for strings.
 */
using System;

namespace Relativity.TransferApi.Core.Extensions
{
	internal static class StringExtensions
	{
		public static string SafeFirstChars(this string value, int length)
		{
			if (value == null)
			{
				return null;
			}

			// A negative length passes this test, and Substring then throws
			// ArgumentOutOfRangeException.
			if (value.Length >= length)
			{
				return value.Substring(0, length);
			}

			return value;
		}

		public static string GetLastSegmentSeparated(this string value, char splitChar)
		{
			if (value.Length == 0)
			{
				return value;
			}

			// value must not be null; "a/b/c" gives "c", "a/" gives "", and text without the
			// separator comes back whole.
			int lastSeparatorIndex = value.LastIndexOf(splitChar);
			if (lastSeparatorIndex != -1)
			{
				return value.Substring(lastSeparatorIndex + 1);
			}

			return value;
		}
	}
}
