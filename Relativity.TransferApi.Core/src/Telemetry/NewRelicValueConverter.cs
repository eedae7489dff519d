/*
 * Formats dates and doubles as strings for telemetry attributes.
 */
using System;

namespace Relativity.TransferApi.Core.Telemetry
{
	internal static class NewRelicValueConverter
	{
		public static string Convert(DateTime dateTime)
		{
			return dateTime.ToString("O");
		}

		public static string Convert(double doubleValue)
		{
			// One decimal place, rounded: 2.46 becomes "2.5", with the current culture's decimal
			// separator.
			return doubleValue.ToString("F1");
		}
	}
}
