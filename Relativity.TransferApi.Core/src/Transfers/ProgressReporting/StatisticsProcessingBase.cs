/*
 * Defines the pipeline that turns progress, enumeration and final-result streams into one stream
 * of TransferStatistics, leaving the actual merging to subclasses. Each event is wrapped in a
 * three-slot tuple with only its own slot filled, so one Merge step can route it to the matching
 * abstract method. Every non-null result is written to StoredStatistics, which the subclass then
 * reads when it handles the next event.
 */
using System;
using System.Reactive.Linq;
using Relativity.TransferApi.Core.Enumeration.Dto;
using Relativity.TransferApi.Core.Interfaces.Dto;
using Relativity.TransferApi.Core.Interfaces.Transfers.ProgressReporting;
using Relativity.TransferApi.Interfaces.Dto;
using Serilog;

namespace Relativity.TransferApi.Core.Transfers.ProgressReporting
{
    internal abstract class StatisticsProcessingBase : IStatisticsProcessing
    {
        protected readonly ILogger Logger;
        /// <summary>
        /// Updated only by the pipeline's Do step, so the value seen by a merge method is the
        /// result of the previous event.
        /// </summary>
        protected TransferStatistics StoredStatistics { get; private set; }

        protected abstract TransferStatistics MergeStatisticsWithTransfer(TransferProgress transferProgress);
        protected abstract TransferStatistics MergeStatisticsWithEnumeration(EnumerationStatistic enumerationStatistic);
        protected abstract TransferStatistics MergeStatisticsWithResult(TransferResult mergedResult);

        protected StatisticsProcessingBase(ILogger logger)
        {
            Logger = logger;
        }

        public IObservable<TransferStatistics> Create(
            IObservable<TransferProgress> transferProgressObservable,
            IObservable<EnumerationStatistic> enumerationObservable,
            IObservable<TransferResult> finalResultObservable)
        {
            // Only the last enumeration summary and the last final result are used;
            // LastOrDefaultAsync yields null for an empty stream, which produces an all-null tuple
            // that Merge turns into null and that the Where filter then drops.
            return transferProgressObservable
                .Where(tp => tp != null && tp.Type == TransferProgressType.Statistics)
                .Select(UnifyToMerge)
                .Merge(
                    enumerationObservable.LastOrDefaultAsync().Select(UnifyToMerge))
                .Merge(finalResultObservable.LastOrDefaultAsync().Select(UnifyToMerge))
                .Select(Merge)
                .Where(x => x != null)
                .Do(x => StoredStatistics = x);
        }

        private (TransferProgress, EnumerationStatistic, TransferResult) UnifyToMerge(TransferProgress transfer)
        {
            return (transfer, null, null);
        }

        private (TransferProgress, EnumerationStatistic, TransferResult) UnifyToMerge(
            EnumerationStatistic enumeration)
        {
            return (null, enumeration, null);
        }

        private (TransferProgress, EnumerationStatistic, TransferResult) UnifyToMerge(TransferResult result)
        {
            return (null, null, result);
        }

        /// <summary>
        /// Exactly one slot is filled by the UnifyToMerge overloads, so the order of the checks
        /// only matters for an all-null tuple.
        /// </summary>
        private TransferStatistics Merge((TransferProgress, EnumerationStatistic, TransferResult) merged)
        {
            if (merged.Item1 != null)
            {
                return MergeStatisticsWithTransfer(merged.Item1);
            }

            if (merged.Item2 != null)
            {
                return MergeStatisticsWithEnumeration(merged.Item2);
            }

            if (merged.Item3 != null)
            {
                return MergeStatisticsWithResult(merged.Item3);
            }

            Logger.Warning("Merging transfer and enumeration statistics resulted in null.");
            return null;
        }
    }
}
