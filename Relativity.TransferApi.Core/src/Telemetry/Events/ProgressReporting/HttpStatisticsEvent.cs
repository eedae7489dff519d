/*
 * Telemetry event carrying HTTP request counts and total request length, reported unchanged under
 * the HttpStatistics name; no ratio or difference is derived here.
 */
using System;

namespace Relativity.TransferApi.Core.Telemetry.Events.ProgressReporting
{
	class HttpStatisticsEvent : TelemetryItem
	{
		public HttpStatisticsEvent(
			Guid correlationId,
			DateTime timestamp,
			long successfulRequestsCount,
			long totalRequestsCount,
			long totalRequestsLength) : base(correlationId, timestamp)
		{
			AddDimension("job.http_statistics.success_request_count", successfulRequestsCount);
			AddDimension("job.http_statistics.total_request_count", totalRequestsCount);
			AddDimension("job.http_statistics.total_request_length", totalRequestsLength);
		}

		public override string Name => "HttpStatistics";
	}
}
