/*
 * Turns the callbacks of an Azure DataMovement transfer context into a stream of TransferProgress
 * values for subscribed observers. The wrapper is built lazily: when the Lazy from
 * CreateContextWrapper is first read, Create gets a wrapper from the injected factory, hooks the
 * aggregate progress handler and the per-file transferred, failed and skipped events, and emits a
 * restart marker. Each per-file event becomes source and destination references, has any exception
 * adapted, bumps a counter and is pushed to the subject. Complete or OnError ends the stream and
 * logs the final counts.
 */
namespace Relativity.TransferApi.Azure.Cloud.Context
{
    using System;
    using System.IO;
    using System.Reactive.Subjects;
    using System.Threading;
    using Extensions;
    using Interfaces.Cloud;
    using Interfaces.Cloud.Adapters;
    using Interfaces.Cloud.Context;
    using Relativity.TransferApi.Interfaces.Exceptions.Adapters;
    using Relativity.TransferApi.Interfaces.Utility.Adapters;
    using Microsoft.Azure.Storage.DataMovement;
    using Relativity.TransferApi.Core;
    using Relativity.TransferApi.Core.Dto;
    using Relativity.TransferApi.Core.Interfaces.Dto;
    using Relativity.TransferApi.Core.Interfaces.Utility;
    using Relativity.TransferApi.Core.Logging;
    using Relativity.TransferApi.Core.Transfers;
    using Relativity.TransferApi.Core.Utility;
    using Relativity.TransferApi.Interfaces;
    using Relativity.TransferApi.Interfaces.Dto;
    using Serilog;

    internal class ObservableTransferContext : IObservableTransferContext
    {
        private readonly IAuthenticationTokenHashConverter _authenticationTokenHashConverter;
        private readonly ITransferContextWrapperFactory _contextWrapperFactory;
        private readonly IExceptionAdapter<IOException> _ioExceptionAdapter;
        private readonly ILogger _logger;
        private readonly ISubject<TransferProgress> _progressSubject;
        private readonly ITimeProvider _timeProvider;
        private readonly IExceptionAdapter<TransferException> _transferExceptionAdapter;
        private readonly ITransferItemConverter _transferItemConverter;

        /// <summary>
        /// Set by Create and read by every event handler for its correlation id; a later Create
        /// replaces it, after which handlers report the newer wrapper's id.
        /// </summary>
        private ITransferContextWrapper _contextWrapper;

        /// <summary>
        /// Per-outcome event counts, incremented with Interlocked so concurrent handlers lose no
        /// updates; shared by every wrapper this instance creates.
        /// </summary>
        private long _succeededEventsCount;
        private long _failedEventsCount;
        private long _skippedEventsCount;

        public ObservableTransferContext(
            ITimeProvider timeProvider,
            ITransferContextWrapperFactory contextWrapperFactory,
            IExceptionAdapter<IOException> ioExceptionAdapter,
            IExceptionAdapter<TransferException> transferExceptionAdapter,
            ITransferItemConverter transferItemConverter,
            IAuthenticationTokenHashConverter authenticationTokenHashConverter,
            ILogger logger)
        {
            _timeProvider = timeProvider;
            _contextWrapperFactory = contextWrapperFactory;
            _ioExceptionAdapter = ioExceptionAdapter;
            _transferExceptionAdapter = transferExceptionAdapter;
            _transferItemConverter = transferItemConverter;
            _authenticationTokenHashConverter = authenticationTokenHashConverter;
            _logger = logger;

            // A plain Subject keeps no history: an observer that subscribes after a value is
            // pushed, including the restart marker, does not receive it.
            _progressSubject = new Subject<TransferProgress>();
        }

        /// <summary>
        /// The factory delegate runs only on first access to Value and at most once per Lazy; each
        /// Lazy returned here runs its own Create, so reading several creates several wrappers,
        /// each with handlers attached.
        /// </summary>
        public Lazy<ITransferContextWrapper> CreateContextWrapper(Guid correlationId, TransferOptions configuration)
        {
            return new Lazy<ITransferContextWrapper>(() => Create(correlationId, configuration));
        }

        /// <summary>
        /// Ends the progress stream for all observers, then logs the totals accumulated so far.
        /// </summary>
        public void Complete()
        {
            _progressSubject.OnCompleted();
            LogEventsCount();
        }

        /// <summary>
        /// The error reaches observers as the terminal notification before the totals are logged.
        /// </summary>
        public void OnError(Exception exception)
        {
            _progressSubject.OnError(exception);
            LogEventsCount();
        }

        public IDisposable Subscribe(IObserver<TransferProgress> observer)
        {
            return _progressSubject.Subscribe(observer);
        }

        /// <summary>
        /// Handlers are attached before the restart marker is sent, and the marker goes out before
        /// the wrapper is returned, so observers see the restart before any progress from the new
        /// context.
        /// </summary>
        private ITransferContextWrapper Create(Guid correlationId, TransferOptions configuration)
        {
            _contextWrapper = _contextWrapperFactory.Create(correlationId, configuration);
            _contextWrapper.ProgressHandler = new SynchronousProgress<TransferStatus>(OnProgress);
            _contextWrapper.FileTransferred += OnFileTransferred;
            _contextWrapper.FileFailed += OnFileFailed;
            _contextWrapper.FileSkipped += OnFileSkipped;
            _progressSubject.OnNext(TransferProgress.CreateTransferRestartedMarker(correlationId, DateTime.UtcNow));

            return _contextWrapper;
        }

        private void OnProgress(TransferStatus transferStatus)
        {
            // Statuses the IsEmpty extension reports as empty produce no progress value.
            if (transferStatus.IsEmpty())
            {
                return;
            }

            // Carries the aggregate byte and file counts reported by DataMovement, timestamped by
            // the injected time provider.
            var progress = new TransferProgress(_contextWrapper.CorrelationId, _timeProvider.UtcNow,
                transferStatus.BytesTransferred, transferStatus.NumberOfFilesTransferred,
                transferStatus.NumberOfFilesFailed, transferStatus.NumberOfFilesSkipped);

            _progressSubject.OnNext(progress);
        }

        private void OnFileFailed(object sender, TransferEventArgs args)
        {
            var (source, destination) = GetTransferItemReferences(args);
            // The exception is adapted with the destination path and a token hash before being
            // reported.
            var exception = AdaptException(args);

            var traferProgress = new TransferProgress(_contextWrapper.CorrelationId, _timeProvider.UtcNow,
                source, destination, exception, TransferProgressType.Failed);

            Interlocked.Increment(ref _failedEventsCount);
            _progressSubject.OnNext(traferProgress);
            LogOnGoingEventsCount();
        }

        private void OnFileTransferred(object sender, TransferEventArgs args)
        {
            var (source, destination) = GetTransferItemReferences(args);
            var itemWritingStatus = MapItemWritingStatus(args.Status);

            var traferProgress = new TransferProgress(_contextWrapper.CorrelationId, _timeProvider.UtcNow,
                source, destination, itemWritingStatus);

            Interlocked.Increment(ref _succeededEventsCount);
            _progressSubject.OnNext(traferProgress);
            LogOnGoingEventsCount();
        }

        /// <summary>
        /// Copied maps to Created and Overwritten to Overwritten; any other status, or null, yields
        /// null, so a transferred event may carry no writing status.
        /// </summary>
        private static ItemWritingStatus? MapItemWritingStatus(TransferItemStatus? status)
        {
            return status switch
            {
                TransferItemStatus.Copied => ItemWritingStatus.Created,
                TransferItemStatus.Overwritten => ItemWritingStatus.Overwritten,
                _ => null
            };
        }

        private void OnFileSkipped(object sender, TransferEventArgs args)
        {
            var (source, destination) = GetTransferItemReferences(args);
            var exception = AdaptException(args);

            var traferProgress = new TransferProgress(_contextWrapper.CorrelationId, _timeProvider.UtcNow,
                source, destination, exception, TransferProgressType.Skipped);

            Interlocked.Increment(ref _skippedEventsCount);
            _progressSubject.OnNext(traferProgress);
            LogOnGoingEventsCount();
        }

        /// <summary>
        /// A TransferException or IOException goes to its adapter with the destination's absolute
        /// path and a value the token hash converter derives from the event; any other exception,
        /// or null, is returned unchanged.
        /// </summary>
        private Exception AdaptException(TransferEventArgs args)
        {
            var exception = args.Exception switch
            {
                TransferException transferE => _transferExceptionAdapter.Adapt(transferE,
                    GetTransferItemReferences(args).destination.AbsolutePath,
                    _authenticationTokenHashConverter.Convert(args)),
                IOException ioE => _ioExceptionAdapter.Adapt(ioE,
                    GetTransferItemReferences(args).destination.AbsolutePath,
                    _authenticationTokenHashConverter.Convert(args)),
                _ => args.Exception
            };

            return exception;
        }

        /// <summary>
        /// Converts the DataMovement source and destination of an event into TransferItemReference
        /// values through the injected converter.
        /// </summary>
        private (TransferItemReference source, TransferItemReference destination) GetTransferItemReferences(
            TransferEventArgs transferEventArgs)
        {
            return (_transferItemConverter.Convert(transferEventArgs.Source),
                _transferItemConverter.Convert(transferEventArgs.Destination));
        }

        /// <summary>
        /// Logs the three totals as structured properties on the injected logger.
        /// </summary>
        private void LogEventsCount()
        {
            _logger
                .ForContext(LoggerProperty.SucceededCount, _succeededEventsCount)
                .ForContext(LoggerProperty.FailedCount, _failedEventsCount)
                .ForContext(LoggerProperty.SkippedCount, _skippedEventsCount)
                .Information("Total number of files (events) reported by DMLib.");
        }

        private void LogOnGoingEventsCount()
        {
            var succeeded = Interlocked.Read(ref _succeededEventsCount);
            var failed = Interlocked.Read(ref _failedEventsCount);
            var skipped = Interlocked.Read(ref _skippedEventsCount);

            // Logs only when the combined count is a multiple of 100000: 99999 succeeded plus 1
            // failed gives 100000 and logs, while 100001 does not.
            if ((succeeded + failed + skipped) % 100000 == 0)
            {
                _logger
                    .ForContext<ObservableTransferContext>()
                    .ForContext(LoggerProperty.SucceededCount, succeeded)
                    .ForContext(LoggerProperty.FailedCount, failed)
                    .ForContext(LoggerProperty.SkippedCount, skipped)
                    .Information("Number of partially reported files (events) by DMLib.");
            }
        }
    }
}
