/*
 * Per-transfer HTTP counters, kept as public fields so Interlocked can update them by reference.
 */
namespace Relativity.TransferApi.Core.Telemetry
{
	internal class HttpRequestsStatistics
	{
		public long TotalRequestsCount;
		public long SuccessRequestsCount;
		public long RequestsContentLength;
	}
}
