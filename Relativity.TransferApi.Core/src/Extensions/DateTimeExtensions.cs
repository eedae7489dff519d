/*
 * Converts a DateTime to whole milliseconds since the Unix epoch, truncated toward zero and
 * ignoring its Kind.
 */
namespace Relativity.TransferApi.Core.Extensions
{
	using System;

	internal static class DateTimeExtensions
	{
		internal static long ToEpoch(this DateTime dateTime)
		{
			DateTime epoch = new DateTime(1970, 1, 1);
			return (long) (dateTime - epoch).TotalMilliseconds;
		}
	}
}
