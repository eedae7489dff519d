/*
 * Splits an HTTP Range header value such as "bytes=0-499" into numeric From and To values, here 0
 * and 499.
 */
using System;

namespace Relativity.TransferApi.Azure.Synchronizators
{
	internal static class HttpRequestRangeParser
	{
		public static RangeValues ParseRange(string range)
		{
			var rangeValues = range.Split(new[] { '=' });

			if (rangeValues.Length != 2)
			{
				throw new ArgumentException("Invalid range format");
			}

			var fromTo = rangeValues[1].Split(new[] { '-' });

			if (fromTo.Length != 2)
			{
				throw new ArgumentException("Invalid range format");
			}

			// Exactly one '=' and one '-' with text on both sides are required, so open forms like
			// "bytes=500-" or "bytes=-500" and lists such as "0-1,5-6" fail with
			// ArgumentException.
			if (string.IsNullOrEmpty(fromTo[0]) || string.IsNullOrEmpty(fromTo[1]))
			{
				throw new ArgumentException("Invalid range format");
			}

			// Non-numeric parts throw from long.Parse instead.
			var from = long.Parse(fromTo[0]);
			var to = long.Parse(fromTo[1]);

			return new RangeValues(from, to);
		}
	}

	internal record RangeValues(long From, long To);
}
