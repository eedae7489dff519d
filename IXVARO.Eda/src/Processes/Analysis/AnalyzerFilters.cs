/*
 * Collects the timestamps that date range filters can use and tests them against a window that
 * starts after a minimum date and ends at the current UTC time, with both ends excluded. Emails
 * supply their sent and appointment times, communications their sent date, and other documents
 * their created and last modified times. Values equal to DateTime.MinValue count as unset.
 */
using IXVARO.Dps;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXVARO.Eda.Processes.Analysis
{
	public static class AnalyzerFilters
	{
		public static void FilterDateRangeTimeStamps(DpsDocument item, DateTime minAcceptable, out DateTime minResult, out DateTime maxResult)
		{
			// Both outputs stay at the default DateTime when no timestamp falls inside the window.
			minResult = new DateTime();
			maxResult = new DateTime();

			var timeStamps = GetFilterableTimeStamps(item).Where(d => d > minAcceptable && d < DateTime.UtcNow);

			if (timeStamps.Count() > 0)
			{
				minResult = timeStamps.Min();
				maxResult = timeStamps.Max();
			}
		}

		public static bool ContainsValidDateRangeFilterTimeStamp(IEnumerable<DateTime> eligibleTimestamps, DateTime minAcceptable)
		{
			return eligibleTimestamps.Any(d => d > minAcceptable && d < DateTime.UtcNow);
		}

		public static IEnumerable<DateTime> GetFilterableTimeStamps(DpsDocument item)
		{
			switch (item)
			{
				case DpsEmail email:
					return GetFilterableTimeStamps(email);
				case DpsCommunication comm:
					return GetFilterableTimeStamps(comm);
				default:
					return new[] { item.Created, item.LastMod }.Where(d => d > DateTime.MinValue);
			}
		}

		public static IEnumerable<DateTime> GetFilterableTimeStamps(DpsEmail item)
		{
			return new[] { item.Sent, item.AppointmentData.StartTime, item.AppointmentData.EndTime }.Where(d => d > DateTime.MinValue);
		}

		public static IEnumerable<DateTime> GetFilterableTimeStamps(DpsCommunication item)
		{
			return new[] { item.DateSent }.Where(d => d > DateTime.MinValue);
		}
	}
}
