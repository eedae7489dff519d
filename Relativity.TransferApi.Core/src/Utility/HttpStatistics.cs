/*
 * Holds per-module HTTP request counts and total content length for one transfer, as sent to
 * observers by HttpRequestStatisticsUtils.
 */
namespace Relativity.TransferApi.Core.Utility
{
	internal class HttpStatistics
	{
		public string Module { get; set; }
		public long TotalRequestsCount { get; set; }
		public long TotalRequestsLength { get; set; }
		public long SuccessfulRequestsCount { get; set; }

		public HttpStatistics() { }
	}
}
