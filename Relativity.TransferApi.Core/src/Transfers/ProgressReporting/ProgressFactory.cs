/*
 * Builds transfer statistics snapshots and per-element state records for one transfer, measuring
 * every elapsed time from a start time fixed when the instance is created. Elapsed time comes from
 * the duration service, the average rate from the injected calculator, and the progress value from
 * the calculation strategy. One CreateStatistics overload works from running counters and totals
 * during the transfer. The other combines a final TransferResult with the previous snapshot so
 * that the item total and rates survive into the final record.
 */
using System;
using Relativity.TransferApi.Core.Enumeration.Dto;
using Relativity.TransferApi.Core.Interfaces.Dto;
using Relativity.TransferApi.Core.Interfaces.Transfers.ProgressReporting;
using Relativity.TransferApi.Interfaces.Dto;

namespace Relativity.TransferApi.Core.Transfers.ProgressReporting
{
    internal class ProgressFactory : IProgressFactory
    {
        /// <summary>
        /// Reference point for every elapsed value this instance produces; both statistics
        /// overloads and CreateElementState measure from it.
        /// </summary>
        private readonly DateTime _transferStartTime;
        private readonly ITransferDurationService _transferDurationService;
        private readonly IProgressCalculationStrategy _progressCalculationStrategy;
        private readonly IAverageTransferRateCalculator _averageTransferRateCalculator;

        public ProgressFactory(
            DateTime transferStartTime,
            ITransferDurationService transferDurationService,
            IProgressCalculationStrategy progressCalculationStrategy,
            IAverageTransferRateCalculator averageTransferRateCalculator)
        {
            _transferStartTime = transferStartTime;
            _transferDurationService = transferDurationService;
            _progressCalculationStrategy = progressCalculationStrategy;
            _averageTransferRateCalculator = averageTransferRateCalculator;
        }

        /// <summary>
        /// Builds a snapshot from running counters; null totals pass unchanged to the progress
        /// strategy and into the result, and transferState is null here.
        /// </summary>
        public TransferStatistics CreateStatistics(
            Guid correlationId,
            DateTime? timestamp,
            long currentBytes,
            long currentItems,
            long itemsFailed,
            long itemsSkipped,
            double? currentTransferRate,
            long? totalBytes,
            long? totalItems)
        {
            // A null timestamp becomes default(DateTime), which sorts before any real start time,
            // so the duration service logs a warning and returns zero elapsed.
            TimeSpan elapsed = _transferDurationService.CalculateElapsed(_transferStartTime, timestamp ?? default);
            double averageTransferRate = _averageTransferRateCalculator.CalculateAverageRate(elapsed.TotalSeconds, currentBytes);

            float? progress = _progressCalculationStrategy.CalculateProgress(
                currentBytes,
                currentItems,
                itemsFailed,
                itemsSkipped,
                totalBytes,
                totalItems);

            // Without a timestamp the snapshot is stamped with the transfer start time.
            return new TransferStatistics(
                correlationId,
                timestamp ?? _transferStartTime,
                elapsed,
                currentBytes,
                currentItems,
                itemsFailed,
                itemsSkipped,
                currentTransferRate ?? default,
                averageTransferRate,
                totalBytes,
                totalItems,
                progress,
                transferState: null);
        }

        /// <summary>
        /// Builds the final snapshot from a TransferResult; the item total and both rates come from
        /// the previous snapshot, which may be null.
        /// </summary>
        public TransferStatistics CreateStatistics(
            TransferResult transferResult,
            TransferStatistics transferStatistics)
        {
            TimeSpan elapsed = _transferDurationService.CalculateElapsed(_transferStartTime, transferResult.Timestamp);

            // Files and empty directories count together, e.g. 40 files plus 2 empty directories
            // gives 42 items; failed and skipped counts are summed the same way.
            long currentItems = transferResult.TotalFiles + transferResult.TotalEmptyDirectories;
            long itemsFailed = transferResult.TotalFilesFailed + transferResult.TotalEmptyDirectoriesFailed;
            long itemsSkipped = transferResult.TotalFilesSkipped + transferResult.TotalEmptyDirectoriesSkipped;
            long? totalItemsStats = transferStatistics?.TotalItems;

            float? progress = _progressCalculationStrategy.CalculateProgress(
                transferResult.TotalBytes,
                currentItems,
                itemsFailed,
                itemsSkipped,
                transferResult.TotalRequestedBytes,
                totalItemsStats);

            // Rates are copied from the previous snapshot, or zero when there is none, and the
            // result's own State is carried over.
            return new TransferStatistics(
                transferResult.CorrelationId,
                transferResult.Timestamp,
                elapsed,
                transferResult.TotalBytes,
                currentItems,
                itemsFailed,
                itemsSkipped,
                transferStatistics?.CurrentTransferRateMbps ?? default,
                transferStatistics?.AverageTransferRateMbps ?? default,
                transferResult.TotalRequestedBytes,
                totalItemsStats,
                progress,
                transferResult.State);
        }

        public TransferElementState CreateElementState(TransferProgress progress)
        {
            TimeSpan elapsed = _transferDurationService.CalculateElapsed(_transferStartTime, progress.Timestamp);
            return new TransferElementState(
                progress.CorrelationId,
                progress.Timestamp,
                progress.Source.AbsolutePath,
                progress.Destination.AbsolutePath,
                elapsed,
                IsFile(progress),
                progress.Exception,
                progress.Status);
        }

        private static bool IsFile(TransferProgress progress)
        {
            // IsFile is nullable, so a null flag on both ends gives false.
            return progress.Source.IsFile == true || progress.Destination.IsFile == true;
        }
    }
}
