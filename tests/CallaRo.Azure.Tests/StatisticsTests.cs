using System;
using CallaRo.Azure.Transfer;
using CallaRo.Core.Transfer.ProgressReporting;
using CallaRo.Interfaces.ProgressReporting;
using Xunit;

namespace CallaRo.Azure.Tests
{
	public class StatisticsTests
	{
		/// <summary>
		/// Only sender, bytes, items, failed and total items vary between reports; every other
		/// field is fixed.
		/// </summary>
		private static JobStatisticsDto Report(ProgressSource sender, long bytes, long items, long failed, long? totalItems) => new JobStatisticsDto
		{
			Sender = sender,
			Statistics = new TransferJobStatistics(Guid.NewGuid(), DateTime.UtcNow, TimeSpan.FromSeconds(1), bytes, items, failed, 0, 1.5, 1.0, null, totalItems),
		};

		[Fact]
		public void TheLatestReportOfEachSourceCountsOnceAndTheTotalsComeFromTheLatestReport()
		{
			Guid job = Guid.NewGuid();
			var aggregator = new StatisticsAggregator(job);

			aggregator.Aggregate(Report(ProgressSource.TapiTransfer, 100, 1, 0, 5));
			aggregator.Aggregate(Report(ProgressSource.TapiTransfer, 300, 3, 1, 5));
			TransferJobStatistics sum = aggregator.Aggregate(Report(ProgressSource.CloudUpload, 50, 2, 0, 9));

			// The first transfer report is replaced by the second, not added to it.
			Assert.Equal(350, sum.CurrentBytesTransferred);
			// 3 + 2 items and 1 + 0 failed, taken from the latest report of each source.
			Assert.Equal(5, sum.CurrentItemsTransferred);
			Assert.Equal(1, sum.CurrentItemsFailed);
			// 9 comes from the last report received, not from a sum or from the first report.
			Assert.Equal(9, sum.TotalItems);
			Assert.Equal(job, sum.CorrelationId);
		}
	}
}
