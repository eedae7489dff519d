/*
 * Holds the five progress reporters for one transfer: succeeded, failed and skipped items, job
 * statistics and step progress. TransferProgressHandlerBuilder.Create builds one by wrapping each
 * configured callback in a SynchronousProgress.
 */
using System;
using System.Collections.Generic;
using CallaRo.Interfaces.ProgressReporting;
namespace CallaRo.Core.ProgressReporting
{
    internal class TransferProgressHandler : ITransferProgressHandler
    {
        internal TransferProgressHandler(
            IProgress<TransferItemState> succeededElementReporter,
            IProgress<TransferItemState> failedElementReporter,
            IProgress<TransferItemState> skippedElementReporter,
            IProgress<TransferJobStatistics> statisticsReporter,
            IProgress<IReadOnlyCollection<StepProgress>> progressStepsReporter)
        {
            // Arguments are stored as given, with no null check. The parameter order (succeeded,
            // failed, skipped, statistics, steps) differs from the assignment order, so positional
            // callers must follow the parameter list.
            SucceededItem = succeededElementReporter;
            FailedItem = failedElementReporter;
            Statistics = statisticsReporter;
            ProgressSteps = progressStepsReporter;
            SkippedItem = skippedElementReporter;
        }

        public IProgress<TransferJobStatistics> Statistics { get; }

        public IProgress<TransferItemState> FailedItem { get; }
        
        public IProgress<TransferItemState> SucceededItem { get; }
        
        public IProgress<IReadOnlyCollection<StepProgress>> ProgressSteps { get; }
        
        public IProgress<TransferItemState> SkippedItem { get; }
    }
}
