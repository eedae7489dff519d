/*
 * Turns three event sources (progress statistics events, the enumeration summary and the final
 * result) into a series of TransferStatistics for one correlation id. A progress event is
 * converted through the progress factory and then merged with the item and byte totals kept in the
 * last stored snapshot. An enumeration summary adds its totals to that stored snapshot. A final
 * result is handed to the factory together with it. Totals are never allowed to fall below what
 * has already been counted.
 */
using System;
using System.Reactive.Linq;
using Relativity.TransferApi.Core.Enumeration.Dto;
using Relativity.TransferApi.Core.Interfaces.Dto;
using Relativity.TransferApi.Core.Interfaces.Transfers.ProgressReporting;
using Relativity.TransferApi.Core.Logging;
using Relativity.TransferApi.Interfaces.Dto;
using Serilog;

namespace Relativity.TransferApi.Core.Transfers.ProgressReporting
{
    internal class StatisticsProcessing : StatisticsProcessingBase
    {
        private readonly Guid _correlationId;
        private readonly IProgressFactory _progressFactory;
        private readonly ICurrentTransferRateCalculationStrategy _rateCalculation;

        public StatisticsProcessing(
            Guid correlationId,
            ICurrentTransferRateCalculationStrategy rateCalculation,
            IProgressFactory progressProgressFactory,
            ILogger logger)
            : base(logger)
        {
            _correlationId = correlationId;
            _rateCalculation = rateCalculation;
            _progressFactory = progressProgressFactory;
        }

        /// <summary>
        /// The factory is called twice: first without totals to convert the raw counters, then
        /// again inside MergeStatistics with the totals from the last stored snapshot, so totals
        /// learned from enumeration are not lost.
        /// </summary>
        protected override TransferStatistics MergeStatisticsWithTransfer(TransferProgress transferProgress)
        {
            // The current rate is worked out against the stored snapshot, which still holds the
            // previous state because the base class stores the new result only after this returns.
            double currentTransferRate = _rateCalculation.CalculateCurrentTransferRate(
                transferProgress,
                StoredStatistics);

            TransferStatistics mergedTransferStatistics = _progressFactory.CreateStatistics(
                transferProgress.CorrelationId,
                transferProgress.Timestamp,
                transferProgress.BytesTransferred,
                transferProgress.ItemsTransferred,
                transferProgress.ItemsFailed,
                transferProgress.ItemsSkipped,
                currentTransferRate,
                totalBytes: default,
                totalItems: default);

            return MergeStatistics(mergedTransferStatistics, StoredStatistics?.TotalBytes, StoredStatistics?.TotalItems);
        }

        /// <summary>
        /// When no statistics are stored yet, MergeStatistics treats the counters as zero, so the
        /// snapshot holds only the enumeration totals.
        /// </summary>
        protected override TransferStatistics MergeStatisticsWithEnumeration(EnumerationStatistic enumerationStatistic)
        {
            return MergeStatistics(
                StoredStatistics,
                enumerationStatistic?.TotalBytes,
                enumerationStatistic?.TotalFiles);
        }

        protected override TransferStatistics MergeStatisticsWithResult(TransferResult mergedResult)
        {
            return _progressFactory.CreateStatistics(
                mergedResult,
                StoredStatistics);
        }

        /// <summary>
        /// Re-creates a snapshot under this processor's correlation id, with totals clamped up to
        /// the current counts.
        /// </summary>
        private TransferStatistics MergeStatistics(
            TransferStatistics transferStatistics,
            long? totalBytes,
            long? totalItems)
        {
            long allBytesCurrently = transferStatistics?.CurrentBytesTransferred ?? 0;
            long itemsTransferred = transferStatistics?.CurrentItemsTransferred ?? 0;
            long itemsFailed = transferStatistics?.CurrentItemsFailed ?? 0;
            long itemsSkipped = transferStatistics?.CurrentItemsSkipped ?? 0;
            // Failed and skipped items count toward the total, e.g. 90 transferred, 5 failed and 5
            // skipped gives 100.
            long allItemsCurrently = itemsTransferred + itemsFailed + itemsSkipped;

            // A total that is not above the current count is raised to it, e.g. a total of 100
            // with 120 items already counted becomes 120; a null total stays null.
            totalBytes = (totalBytes != null && totalBytes <= allBytesCurrently)
                ? allBytesCurrently
                : totalBytes;
            totalItems = (totalItems != null && totalItems <= allItemsCurrently)
                ? allItemsCurrently
                : totalItems;

            // Called after clamping, so totalItems here is null, above the current count, or equal
            // to it.
            LogEventsCount(allItemsCurrently, totalItems);

            return _progressFactory.CreateStatistics(
                _correlationId,
                transferStatistics?.Timestamp,
                allBytesCurrently,
                itemsTransferred,
                itemsFailed,
                itemsSkipped,
                transferStatistics?.CurrentTransferRateMbps,
                totalBytes,
                totalItems);
        }

        private void LogEventsCount(long allItemsCurrently, long? totalItems)
        {
            if (ShouldNotLog(allItemsCurrently, totalItems))
            {
                return;
            }

            ILogger logger = Logger
                .ForContext<StatisticsProcessing>()
                .ForContext(LoggerProperty.CurrentItemsCount, allItemsCurrently)
                .ForContext(LoggerProperty.ResultFromEnumeration, totalItems.Value);

            if (allItemsCurrently == totalItems.Value)
            {
                logger.Information("Requested and reported items are equal");
                return;
            }

            if (allItemsCurrently % 100000 == 0)
            {
                logger.Warning("Reported items are grater than requested items");
            }
        }

        private static bool ShouldNotLog(long allItemsCurrently, long? totalItems)
        {
            // Logging happens only once a known total has been reached by the current count.
            return totalItems == null || allItemsCurrently < totalItems;
        }
    }
}
