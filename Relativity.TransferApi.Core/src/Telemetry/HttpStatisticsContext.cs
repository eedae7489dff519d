/*
 * Collects HTTP request counts and summed content lengths per module name and per correlation id,
 * in one process-wide instance. Both public methods ignore an empty correlation id, then find or
 * create the counters through GetRequestsHttpStatistics and update them with Interlocked, so
 * concurrent requests record without a lock.
 */
using Relativity.TransferApi.Core.Interfaces.Telemetry;
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Relativity.TransferApi.Core.Telemetry
{
	internal class HttpStatisticsContext : IHttpStatisticsContext
	{
		public ConcurrentDictionary<string, ConcurrentDictionary<Guid, HttpRequestsStatistics>> ModuleTransferHttpStatisticsMap { get; }
		/// <summary>
		/// The private constructor makes this the only instance, so every caller shares one map.
		/// </summary>
		public static IHttpStatisticsContext Instance { get; } = new HttpStatisticsContext();

		private HttpStatisticsContext()
		{
			ModuleTransferHttpStatisticsMap = new ConcurrentDictionary<string, ConcurrentDictionary<Guid, HttpRequestsStatistics>>();
		}

		public void AddSuccessRequestsStatistics(string moduleName, Guid correlationId, long contentLength)
		{
			// An empty correlation id records nothing, so uncorrelated requests never appear in
			// the map.
			if (correlationId == Guid.Empty)
			{
				return;
			}

			HttpRequestsStatistics httpRequestStatistics = GetRequestsHttpStatistics(moduleName, correlationId);

			Interlocked.Increment(ref httpRequestStatistics.SuccessRequestsCount);
			// Content lengths accumulate per correlation id: two successes of 100 and 250 bytes
			// leave SuccessRequestsCount 2 and RequestsContentLength 350.
			Interlocked.Add(ref httpRequestStatistics.RequestsContentLength, contentLength);
		}

		public void IncrementTotalRequests(string moduleName, Guid correlationId)
		{
			if (correlationId == Guid.Empty)
			{
				return;
			}

			HttpRequestsStatistics httpRequestStatistics = GetRequestsHttpStatistics(moduleName, correlationId);
			Interlocked.Increment(ref httpRequestStatistics.TotalRequestsCount);
		}

		/// <summary>
		/// GetOrAdd is used at both levels; if two threads race, a factory may run twice, but only
		/// one stored value is returned to both, so all increments land on the same object.
		/// </summary>
		private HttpRequestsStatistics GetRequestsHttpStatistics(string moduleName, Guid correlationId)
		{
			ConcurrentDictionary<Guid, HttpRequestsStatistics> requestCorrelationIdHttpRequestsStatisticsMap =
				ModuleTransferHttpStatisticsMap.GetOrAdd(
					moduleName,
					s => new ConcurrentDictionary<Guid, HttpRequestsStatistics>());

			HttpRequestsStatistics httpRequestStatistics = 
				requestCorrelationIdHttpRequestsStatisticsMap.GetOrAdd(
				correlationId,
				guid => new HttpRequestsStatistics
				{
					TotalRequestsCount = 0,
					SuccessRequestsCount = 0,
					RequestsContentLength = 0
				});

			return httpRequestStatistics;
		}
	}
}
