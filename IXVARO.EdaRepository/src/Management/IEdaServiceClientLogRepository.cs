using IXVARO.EdaData.Management;

using System;
using System.Collections.Generic;


namespace IXVARO.EdaRepository.Management
{
	/// <summary>
	/// Contract for service client log entries and their removal by age.
	/// </summary>
	public interface IEdaServiceClientLogRepository
	{
		/// <summary>
		/// Insert multiple service client logs into the database
		/// </summary>
		/// <param name="entries">The entries to insert</param>
		void AddServiceClientLogEntries(IEnumerable<EdaServiceClientLog> entries);

		(int totalRecords, Func<int, int, ICollection<EdaServiceClientLog>> nextPage) GetLogEntriesQuery(DateTime? startTime, DateTime? endTime,
			IEnumerable<string> eventTypes, IEnumerable<string> serviceClients);

		/// <summary>
		/// Remove all log messages from a the log before days
		/// </summary>
		/// <param name="days">Truncated messages older than this many days</param>
		/// <returns>The count of entries affected (removed)</returns>
		int TruncateServiceLog(int days);
	}
}
