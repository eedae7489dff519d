using System;
using System.Collections.Generic;
using System.Linq;
using CallaRo.Core.Interfaces.Transfer.ProgressReporting;
using CallaRo.Core.Transfer.ProgressReporting;
using CallaRo.Interfaces.ProgressReporting;

namespace CallaRo.Azure.Transfer
{
	/// <summary>
	/// Combines the statistics of every progress source of one job into the job's statistics: the
	/// latest report of each source is kept, the counts are summed over the sources, and the rates,
	/// totals, estimate and state come from the latest report.
	/// </summary>
	internal sealed class StatisticsAggregator : IStatisticsAggregator
	{
		private readonly Guid _transferJobId;
		private readonly Dictionary<ProgressSource, TransferJobStatistics> _latestBySource = new Dictionary<ProgressSource, TransferJobStatistics>();
		private readonly object _lock = new object();

		public StatisticsAggregator(Guid transferJobId)
		{
			_transferJobId = transferJobId;
		}

		public TransferJobStatistics Aggregate(JobStatisticsDto latestJobStatisticsDto)
		{
			lock (_lock)
			{
				TransferJobStatistics latest = latestJobStatisticsDto.Statistics;
				_latestBySource[latestJobStatisticsDto.Sender] = latest;
				IReadOnlyCollection<TransferJobStatistics> all = _latestBySource.Values;

				return new TransferJobStatistics(
					_transferJobId,
					latest.Timestamp,
					latest.Elapsed,
					all.Sum(s => s.CurrentBytesTransferred),
					all.Sum(s => s.CurrentItemsTransferred),
					all.Sum(s => s.CurrentItemsFailed),
					all.Sum(s => s.CurrentItemsSkipped),
					latest.CurrentTransferRateMbps,
					latest.AverageTransferRateMbps,
					latest.TotalBytes,
					latest.TotalItems,
					latest.EstimatedTime,
					latest.JobState);
			}
		}
	}
}
