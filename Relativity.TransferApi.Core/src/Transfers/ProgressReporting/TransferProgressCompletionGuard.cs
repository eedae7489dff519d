/*
 * Tracks how many progress events have arrived for a transfer and lets the caller wait until that
 * count matches the item totals in a RawTransferResult. Counting begins when the guard is built,
 * because the constructor subscribes the counter to the progress stream, and it stops when Dispose
 * releases that subscription. Waiting re-checks the totals on each new progress event. It ends on
 * a match, on the stream completing, or on a timeout, and a timeout is logged as a warning instead
 * of being thrown.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Relativity.TransferApi.Core.Interfaces.Dto;
using Relativity.TransferApi.Core.Interfaces.Transfers.ProgressReporting;
using Relativity.TransferApi.Core.Logging;
using Serilog;

namespace Relativity.TransferApi.Core.Transfers.ProgressReporting
{
    internal class TransferProgressCompletionGuard : ITransferProgressCompletionGuard
    {
        private readonly IDisposable _disposableSubscription;
        private readonly bool _isForFilesTransfer;
        private readonly ILogger _logger;
        private readonly TimeSpan _maxWaitTimeout;
        private readonly IObservable<TransferProgress> _progressObservable;
        private readonly IScheduler _scheduler;
        private readonly ITransferProgressCounter _transferProgressCounter;

        internal TransferProgressCompletionGuard(
            ILogger logger,
            IObservable<TransferProgress> progressObservable,
            ITransferProgressCounter transferProgressCounter,
            TimeSpan maxWaitTimeout,
            bool isForFilesTransfer,
            IScheduler scheduler = null)
        {
            _logger = logger;
            _progressObservable = progressObservable;
            _transferProgressCounter = transferProgressCounter;
            _maxWaitTimeout = maxWaitTimeout;
            _isForFilesTransfer = isForFilesTransfer;
            _scheduler = scheduler;
            // This subscription feeds the counter that AllTransferProgressAlreadyReported compares
            // against; it is held so that Dispose can stop counting.
            _disposableSubscription = _progressObservable.Subscribe(_transferProgressCounter.HandleTransferProgress);
        }

        public async Task WaitForProgressAsync(RawTransferResult rawTransferResult)
        {
            // Checked once before waiting, so no timeout is started when the counts already match.
            if (AllTransferProgressAlreadyReported(rawTransferResult))
            {
                return;
            }

            try
            {
                await WaitForAllTransferProgressAsync(rawTransferResult)
                    .ConfigureAwait(false);
            }
            catch (TimeoutException)
            {
                _logger.Warning("Progress of some files could remain unreported (waiting timeout occurred).");
            }
        }

        public void Dispose()
        {
            _disposableSubscription?.Dispose();
        }

        private async Task WaitForAllTransferProgressAsync(RawTransferResult result)
        {
            // Rx Timeout measures the gap between successive events, so each progress event
            // restarts the wait and the equality check runs again. DefaultIfEmpty keeps the await
            // from throwing when the stream completes without a match.
            await CreateTimeoutObservable()
                .Where(_ => AllTransferProgressAlreadyReported(result))
                .Take(1)
                .DefaultIfEmpty();
        }

        private IObservable<TransferProgress> CreateTimeoutObservable()
        {
            // Without a supplied scheduler, Timeout uses the Rx default scheduler.
            if (_scheduler == null)
            {
                return _progressObservable.Timeout(_maxWaitTimeout);
            }

            return _progressObservable.Timeout(_maxWaitTimeout, _scheduler);
        }

        private bool AllTransferProgressAlreadyReported(RawTransferResult result)
        {
#pragma warning disable CA1062 // Validate arguments of public methods
            // All six outcome counts are summed and compared with the events counted, e.g. 8 files
            // transferred, 1 failed and 1 skipped match a counter of 10.
            bool areEqual = result.TotalFilesTransferred
                            + result.TotalEmptyDirectoriesTransferred
                            + result.TotalFilesFailed
                            + result.TotalEmptyDirectoriesFailed
                            + result.TotalFilesSkipped
                            + result.TotalEmptyDirectoriesSkipped == _transferProgressCounter.CurrentCount;
#pragma warning restore CA1062 // Validate arguments of public methods

            // Logging runs on every check, so each progress event that arrives while the counts
            // differ writes another warning.
            LogProgressData(result, areEqual);
            return areEqual;
        }

        private void LogProgressData(RawTransferResult result, bool allItemsWereReported)
        {
            ILogger logger = _logger
                .ForContext(LoggerProperty.RxCounter, _transferProgressCounter.CurrentCount)
                .ForContext(LoggerProperty.ResultFailedFiles, result.TotalFilesFailed)
                .ForContext(LoggerProperty.ResultSkippedFiles, result.TotalFilesSkipped)
                .ForContext(LoggerProperty.ResultTransferredFiles, result.TotalFilesTransferred)
                .ForContext(LoggerProperty.Type, nameof(TransferProgressCompletionGuard))
                .ForContext(LoggerProperty.IsGuardForFilesTransfer, _isForFilesTransfer);

            string message = BuildMessage(allItemsWereReported);
            if (!allItemsWereReported)
            {
                logger.Warning(message);
                return;
            }

            logger.Information(message);
        }

        private string BuildMessage(bool isEqual)
        {
            const string equalityState = "equal";
            const string unEqualityState = "NOT";
            const string fileTransfer = "files";
            const string directoriesTransfer = "empty directories";

            return
                $"Number of items for {(_isForFilesTransfer ? fileTransfer : directoriesTransfer)} transfer reported in {nameof(RawTransferResult)} is {(isEqual ? string.Empty : unEqualityState)} {equalityState} to number of events reported by Rx.";
        }
    }
}
