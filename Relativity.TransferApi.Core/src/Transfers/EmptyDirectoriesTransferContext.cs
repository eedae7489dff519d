/*
 * Counts the outcome of empty-directory transfers for one correlation id and publishes progress
 * events to subscribers. Callers report each directory as transferred, failed or skipped. Each
 * report bumps one counter under a one-slot semaphore, builds a progress snapshot and an item
 * event inside that lock, and publishes both after leaving it. GetResultAsync reads the counters
 * under the same lock and turns them into a RawTransferResult whose file and byte totals are
 * always zero. Complete or OnError ends the progress stream, while Dispose releases only the
 * semaphore.
 */
namespace Relativity.TransferApi.Core.Transfers
{
    using System;
    using System.Reactive.Subjects;
    using System.Threading;
    using System.Threading.Tasks;

    using Relativity.TransferApi.Core.Interfaces.Dto;
    using Relativity.TransferApi.Core.Interfaces.Transfers;
    using Relativity.TransferApi.Core.Interfaces.Utility;
    using Relativity.TransferApi.Core.Logging;
    using Relativity.TransferApi.Interfaces.Dto;

    using Serilog;

    internal sealed class EmptyDirectoriesTransferContext : ITransferContext
    {
        /// <summary>
        /// The byte and file totals are fixed at zero because this context tracks only directories.
        /// They fill the file slots of results and progress snapshots.
        /// </summary>
        private const long _BYTES_TRANSFERRED = 0L;

        private const long _FILES_TRANSFERRED = 0L;

        private const long _FILES_FAILED = 0L;

        private const long _FILES_SKIPPED = 0L;

        private readonly Guid _correlationId;

        private readonly ISubject<TransferProgress> _progressSubject;

        private readonly ITimeProvider _timeProvider;

        private readonly ILogger _logger;

        /// <summary>
        /// Single-slot semaphore used as an async lock, so that each counter increment and the
        /// snapshots built from it happen together even when reporters run concurrently.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1);

        /// <summary>
        /// The directory counters change only inside SynchronizeAsync. A read from anywhere else
        /// could see values from different reports.
        /// </summary>
        private long _emptyDirectoriesTransferred;

        private long _emptyDirectoriesFailed;

        private long _emptyDirectoriesSkipped;

        public EmptyDirectoriesTransferContext(Guid correlationId, ITimeProvider timeProvider, ILogger logger)
        {
            this._correlationId = correlationId;
            this._timeProvider = timeProvider;
            this._logger = logger;
            // A plain Subject, so an observer that subscribes late sees only the events published
            // after it subscribed.
            this._progressSubject = new Subject<TransferProgress>();
        }

        public void Dispose()
        {
            // Disposes only the semaphore. The progress subject is ended by Complete or OnError,
            // not here.
            this._semaphore?.Dispose();
        }

        public IDisposable Subscribe(IObserver<TransferProgress> observer)
        {
            // Observers attach directly to the subject, and disposing the returned handle detaches
            // them.
            return this._progressSubject.Subscribe(observer);
        }

        public async Task<RawTransferResult> GetResultAsync()
        {
            // Logging and building the result share one locked section, so the logged counts match
            // the returned result. For example, 3 transferred, 1 skipped and 0 failed give a
            // result whose State is TransferCompletedWithWarnings, because RawTransferResult
            // derives State from the skipped and failed directory counts.
            return await this.SynchronizeAsync(
                    () =>
                        {
                            this.LogEmptyDirectoriesCount();

                            return new RawTransferResult(
                                _BYTES_TRANSFERRED,
                                _FILES_TRANSFERRED,
                                _FILES_SKIPPED,
                                _FILES_FAILED,
                                this._emptyDirectoriesTransferred,
                                this._emptyDirectoriesFailed,
                                this._emptyDirectoriesSkipped);
                        }).ConfigureAwait(false);
        }

        public async Task ReportTransferredAsync(IReadOnlyReference source, IReadOnlyReference destination)
        {
            // The snapshots are captured inside the lock but published after it is released.
            // Observers therefore never run while the semaphore is held, and a slow observer
            // cannot hold up other reporters.
            TransferProgress transferProgress = null;
            TransferProgress transferredProgress = null;

            await this.SynchronizeAsync(
                    () =>
                        {
                            // The counter is incremented before the snapshot, so the emitted
                            // progress already includes this directory. The first success gives a
                            // snapshot with 1 transferred.
                            ++this._emptyDirectoriesTransferred;
                            transferProgress = this.GetTransferProgress();
                            transferredProgress = this.GetTransferredProgress(source, destination);
                        }).ConfigureAwait(false);

            // Each report emits two events: the aggregate progress first, then the per-item event.
            this.OnProgress(transferProgress);
            this.OnTransferred(transferredProgress);
        }

        public async Task ReportFailedAsync(IReadOnlyReference source, IReadOnlyReference destination, Exception exception)
        {
            TransferProgress transferProgress = null;
            TransferProgress failedProgress = null;

            await this.SynchronizeAsync(
                    () =>
                        {
                            ++this._emptyDirectoriesFailed;
                            transferProgress = this.GetTransferProgress();
                            failedProgress = this.GetFailedProgress(source, destination, exception);
                        }).ConfigureAwait(false);

            this.OnProgress(transferProgress);
            // OnFailed also writes the failure and its exception to the log at Error level.
            this.OnFailed(failedProgress);
        }

        public async Task ReportSkippedAsync(IReadOnlyReference source, IReadOnlyReference destination, Exception exception)
        {
            TransferProgress transferProgress = null;
            TransferProgress skippedProgress = null;

            await this.SynchronizeAsync(
                    () =>
                        {
                            ++this._emptyDirectoriesSkipped;
                            transferProgress = this.GetTransferProgress();
                            skippedProgress = this.GetSkippedProgress(source, destination, exception);
                        }).ConfigureAwait(false);

            this.OnProgress(transferProgress);
            this.OnSkipped(skippedProgress);
        }

        public void Complete()
        {
            // After completion an Rx subject ignores further OnNext calls, so reports made later
            // reach no observer.
            this._progressSubject.OnCompleted();
        }

        public void OnError(Exception exception)
        {
            // Ends the stream with an error, and each observer's OnError receives the exception.
            this._progressSubject.OnError(exception);
        }

        private void OnProgress(TransferProgress transferProgress)
        {
            this._progressSubject.OnNext(transferProgress);
        }

        private void OnTransferred(TransferProgress transferProgress)
        {
            this._progressSubject.OnNext(transferProgress);
        }

        private void OnFailed(TransferProgress transferProgress)
        {
            // The log entry is written before publishing, so it exists even if an observer throws.
            this._logger.Error(transferProgress.Exception, "Failed to transfer an empty directory.");
            this._progressSubject.OnNext(transferProgress);
        }

        private void OnSkipped(TransferProgress transferProgress)
        {
            this._progressSubject.OnNext(transferProgress);
        }

        private TransferProgress GetTransferProgress()
        {
            // Aggregate snapshot made of the fixed zero file count and the three directory
            // counters, stamped with the time provider's current UTC time. It must be called
            // inside the lock so that the counters are consistent.
            return new TransferProgress(
                this._correlationId,
                this._timeProvider.UtcNow,
                _FILES_TRANSFERRED,
                this._emptyDirectoriesTransferred,
                this._emptyDirectoriesFailed,
                this._emptyDirectoriesSkipped);
        }

        private TransferProgress GetFailedProgress(IReadOnlyReference source, IReadOnlyReference destination, Exception exception)
        {
            // Item event that carries the source, destination and exception and is typed
            // ItemFailed. The skipped and transferred builders differ only in type, and the
            // success builder passes a null exception.
            return new TransferProgress(
                this._correlationId,
                this._timeProvider.UtcNow,
                source,
                destination,
                exception,
                TransferProgressType.ItemFailed);
        }

        private TransferProgress GetSkippedProgress(IReadOnlyReference source, IReadOnlyReference destination, Exception exception)
        {
            return new TransferProgress(
                this._correlationId,
                this._timeProvider.UtcNow,
                source,
                destination,
                exception,
                TransferProgressType.ItemSkipped);
        }

        private TransferProgress GetTransferredProgress(IReadOnlyReference source, IReadOnlyReference destination)
        {
            return new TransferProgress(
                this._correlationId,
                this._timeProvider.UtcNow,
                source,
                destination,
                null,
                TransferProgressType.ItemSucceeded);
        }

        /// <summary>
        /// Async lock helper. Release sits in finally, so a delegate that throws still frees the
        /// slot and later reports are not blocked.
        /// </summary>
        private async Task<T> SynchronizeAsync<T>(Func<T> func)
        {
            try
            {
                await this._semaphore.WaitAsync().ConfigureAwait(false);
                return func();
            }
            finally
            {
                this._semaphore.Release();
            }
        }

        private async Task SynchronizeAsync(Action action)
        {
            try
            {
                await this._semaphore.WaitAsync().ConfigureAwait(false);
                action();
            }
            finally
            {
                this._semaphore.Release();
            }
        }

        private void LogEmptyDirectoriesCount()
        {
            // Serilog's ForContext attaches each count as a log property, with false keeping the
            // value scalar instead of destructuring it. One Information entry is then written.
            this._logger.ForContext(LoggerProperty.SucceededCount, this._emptyDirectoriesTransferred, false)
                .ForContext(LoggerProperty.FailedCount, this._emptyDirectoriesFailed, false)
                .ForContext(LoggerProperty.SkippedCount, this._emptyDirectoriesSkipped, false)
                .Information("Total number of empty directories (events) reported by DataLake API.");
        }
    }
}
