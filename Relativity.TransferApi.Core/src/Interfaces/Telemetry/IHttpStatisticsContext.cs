using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.Telemetry;
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Relativity.TransferApi.Core.Interfaces.Telemetry
{
	internal interface IHttpStatisticsContext
	{
		/// <summary>
		/// Keyed by module name, then by correlation id; both levels are concurrent maps so several
		/// transfers can update at once.
		/// </summary>
		ConcurrentDictionary<string, ConcurrentDictionary<Guid, HttpRequestsStatistics>> ModuleTransferHttpStatisticsMap { get; }
		void AddSuccessRequestsStatistics(string moduleName, Guid correlationId, long contentLength);
		void IncrementTotalRequests(string moduleName, Guid correlationId);
	}
}
