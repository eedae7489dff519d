/*
 * Keeps one running statistics record for a Data Lake transfer by folding in three kinds of input:
 * transfer progress, enumeration totals and the final result. Each base-class hook builds a new
 * record from its input plus StoredStatistics, the previous record. Progress supplies counts,
 * bytes and a rate, and enumeration supplies total bytes and items. Both paths go through
 * MergeStatistics, which keeps totals from falling below current counts and logs when the item
 * count reaches the enumerated total.
 */
using System;
using Relativity.TransferApi.Core.Enumeration.Dto;
using Relativity.TransferApi.Core.Interfaces.Dto;
using Relativity.TransferApi.Core.Interfaces.Transfers.ProgressReporting;
using Relativity.TransferApi.Core.Logging;
using Relativity.TransferApi.Core.Transfers.ProgressReporting;
using Relativity.TransferApi.Interfaces.Dto;
using Serilog;

namespace Relativity.TransferApi.Azure.ProgressReporting
{
	/// <summary>
	/// Merges transfer progress with enumeration progress
	/// to serve as a single source of statistics.
	/// </summary>
	internal class DataLakeStatisticsProcessing : StatisticsProcessingBase
	{
		/// <summary>
		/// Stamped on every merged record in place of the correlation id carried by incoming
		/// progress.
		/// </summary>
		private readonly Guid _correlationId;
		private readonly IProgressFactory _progressFactory;
		private readonly ICurrentTransferRateCalculationStrategy _rateCalculation;

		public DataLakeStatisticsProcessing(
			Guid correlationId,
			ICurrentTransferRateCalculationStrategy rateCalculation,
			IProgressFactory progressProgressFactory,
			ILogger logger
		) : base(logger)
		{
			_correlationId = correlationId;
			_rateCalculation = rateCalculation;
			_progressFactory = progressProgressFactory;
		}

		protected override TransferStatistics? MergeStatisticsWithTransfer(TransferProgress? transferProgress)
		{
			// The rate is worked out from the new progress and the previous record, before that
			// record is replaced.
			double? transferRate = _rateCalculation.CalculateCurrentTransferRate(transferProgress, StoredStatistics);

			var fileshareStatistics = _progressFactory.CreateStatistics(
				transferProgress!.CorrelationId,
				transferProgress.Timestamp,
				transferProgress.BytesTransferred,
				transferProgress.ItemsTransferred,
				transferProgress.ItemsFailed,
				transferProgress.ItemsSkipped,
				transferRate
			);

			// Counts, rate and timestamp come from the new progress, while the byte comparison and
			// both totals come from the stored record, so totals learned from enumeration carry
			// over into each progress update.
			return MergeStatistics(
				fileshareStatistics,
				StoredStatistics?.CurrentBytesTransferred,
				StoredStatistics?.TotalBytes,
				StoredStatistics?.TotalItems
			);
		}

		protected override TransferStatistics? MergeStatisticsWithEnumeration(EnumerationStatistic? enumerationStatistic)
		{
			// Empty directories count as items alongside files; if either figure is missing the
			// sum is null, and MergeStatistics then leaves total items unset.
			long? totalItems = enumerationStatistic?.TotalFiles + enumerationStatistic?.TotalEmptyDirectories;
			// Reuses the stored counts, rate and timestamp, so an enumeration update changes only
			// the totals.
			return MergeStatistics(
				StoredStatistics,
				StoredStatistics?.CurrentBytesTransferred,
				enumerationStatistic?.TotalBytes,
				totalItems
			);
		}

		protected override TransferStatistics? MergeStatisticsWithResult(TransferResult? mergedResult)
		{
			return _progressFactory.CreateStatistics(mergedResult, StoredStatistics);
		}

		private TransferStatistics? MergeStatistics(
			TransferStatistics? transferStatistics,
			long? currentBytes,
			long? totalBytes,
			long? totalItems)
		{
			long currentSucceed = transferStatistics?.CurrentItemsTransferred ?? 0;
			long currentFailed = transferStatistics?.CurrentItemsFailed ?? 0;
			long currentSkipped = transferStatistics?.CurrentItemsSkipped ?? 0;
			long allItemsCurrently = currentSucceed + currentFailed + currentSkipped;

			// A total is raised to match what is already done, so current never exceeds total:
			// with 100 total bytes and 120 bytes reported, the total becomes 120. This check uses
			// the passed-in byte count, before it is updated below.
			if (totalBytes.HasValue && totalBytes <= currentBytes)
			{
				totalBytes = currentBytes
;			}

			// The same holds for items: with 40 enumerated and 45 finished (succeeded, failed and
			// skipped), the total becomes 45.
			if (totalItems.HasValue && totalItems <= allItemsCurrently)
			{
				totalItems = allItemsCurrently;
			}

			LogEventsCount(allItemsCurrently, totalItems);

			// Keeps the larger byte count, so an older progress value cannot lower the reported
			// bytes.
			if (transferStatistics != null && transferStatistics.CurrentBytesTransferred >= currentBytes)
			{
				currentBytes = transferStatistics.CurrentBytesTransferred;
			}

			return _progressFactory.CreateStatistics(
				_correlationId,
				transferStatistics?.Timestamp, //We cannot take new date time of enumeration because we may have a conflict between transferStatistics (which may have older datetime because it had arrived earlier) plus it may lead to masive jumping back of all events stats (which may confuse clients)
				//if enumeration will have an update, fileshareStatistics still will have the newest date time
				currentBytes ?? 0,
				currentSucceed,
				currentFailed,
				currentSkipped,
				transferStatistics?.CurrentTransferRateMbps,
				totalBytes,
				totalItems
			);
		}

		/// <summary>
		/// Logs only when a total is known and the current count has reached it; because
		/// MergeStatistics clamps the total first, that means the two counts are equal, as in 45 of
		/// 45.
		/// </summary>
		private void LogEventsCount(long allItemsCurrently, long? totalItems)
		{
			if (ShouldNotLog(allItemsCurrently, totalItems))
			{
				return;
			}

			ILogger fileShareStatisticsLogger = Logger
				.ForContext<DataLakeStatisticsProcessing>()
				.ForContext(LoggerProperty.CurrentItemsCount, allItemsCurrently)
				.ForContext(LoggerProperty.ResultFromEnumeration, totalItems!.Value);

			if (allItemsCurrently == totalItems!.Value)
			{
				fileShareStatisticsLogger.Information("Requested and reported items are equal");
			}
			else if (allItemsCurrently % 100_000 == 0 && allItemsCurrently > totalItems!.Value)
			{
				fileShareStatisticsLogger.Warning($"Reported items are grater than requested items");
			}
		}

		private static bool ShouldNotLog(long allItemsCurrently, long? totalItems)
		{
			return !totalItems.HasValue || allItemsCurrently < totalItems;
		}
	}
}
