/*
 * Wraps another transfer orchestrator with telemetry reporting. ExecuteTransferAsync starts the
 * telemetry engine and runs the wrapped transfer, then reports either its result or the exception
 * it threw, and stops the engine in a finally block. Each report builds a legacy and a current
 * result event producer. Each of those is registered both alone and inside a combined producer
 * with the transfer's metric producers, all as one-time jobs on the shared engine. Reporting
 * failures are logged and swallowed, so telemetry does not change what the caller receives.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Threading;
using System.Threading.Tasks;
using Relativity.TransferApi.Core.Extensions;
using Relativity.TransferApi.Core.Interfaces.Telemetry;
using Relativity.TransferApi.Core.Interfaces.Telemetry.Metrics;
using Relativity.TransferApi.Core.Interfaces.Transfers;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Telemetry;
using Relativity.TransferApi.Core.Telemetry.Producers;
using Relativity.TransferApi.Interfaces.Dto;
using Serilog;
using EnumerationResult = Relativity.TransferApi.Core.Enumeration.Dto.EnumerationResult;

namespace Relativity.TransferApi.Azure.Transfers
{
    internal class TransferOrchestratorWithTelemetry : ITransferOrchestrator
    {
        private readonly ILogger _logger;
        private readonly IMetricProducersProvider _metricProducersProvider;
        private readonly ITelemetryEngine _telemetryEngine;
        private readonly ITelemetryJobFactory _telemetryJobFactory;
        private readonly ITimeProvider _timeProvider;
        private readonly ITimestampsRepository _timestampsRepository;
        private readonly ITransferOrchestrator _transferOrchestrator;
        private readonly IFailureClassifier _failureClassifier;
        private readonly IFailureCategoryRepository _failureCategoryRepository;

        public TransferOrchestratorWithTelemetry(ITransferOrchestrator transferOrchestrator,
            ITelemetryEngine telemetryEngine,
            ITelemetryJobFactory telemetryJobFactory,
            ITimeProvider timeProvider,
            ITimestampsRepository timestampsRepository,
            IMetricProducersProvider metricProducersProvider,
            IFailureClassifier failureClassifier,
            IFailureCategoryRepository failureCategoryRepository,
            ILogger logger)
        {
            _transferOrchestrator = transferOrchestrator;
            _telemetryEngine = telemetryEngine;
            _telemetryJobFactory = telemetryJobFactory;
            _timeProvider = timeProvider;
            _timestampsRepository = timestampsRepository;
            _metricProducersProvider = metricProducersProvider;
            _failureClassifier = failureClassifier;
            _failureCategoryRepository = failureCategoryRepository;
            _logger = logger;
        }

        public async Task<TransferResult> ExecuteTransferAsync(ITransfer transfer,
            CancellationToken cancellationToken)
        {
            // Started outside the try, so if starting fails the transfer never runs and
            // StopTelemetryAsync is not called.
            await _telemetryEngine.StartAsync(transfer).ConfigureAwait(false);

            try
            {
                TransferResult transferResult = await _transferOrchestrator
                    .ExecuteTransferAsync(transfer, cancellationToken)
                    .ConfigureAwait(false);

                // Reporting errors are caught inside ReportResult, so they never turn a successful
                // transfer into a failure.
                ReportResult(transfer, transferResult);

                return transferResult;
            }
            catch (Exception e)
            {
                // The exception is reported first and then rethrown with a bare throw, so the
                // caller still sees the original exception and stack trace.
                ReportException(transfer, e);

                throw;
            }
            finally
            {
                // Runs on both success and failure. A TimeoutException is logged inside
                // StopTelemetryAsync, but any other exception from stopping escapes the finally
                // block and replaces the returned result or the original exception.
                await StopTelemetryAsync().ConfigureAwait(false);
            }
        }

        public IDisposable Subscribe(IObserver<TransferResult> observer)
        {
            return _transferOrchestrator.Subscribe(observer);
        }

        public IDisposable Subscribe(IObserver<EnumerationResult> observer)
        {
            return _transferOrchestrator.Subscribe(observer);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _transferOrchestrator.Dispose();
            }
        }

        private void ReportException(ITransfer transfer, Exception exception)
        {
            HandleException(() =>
            {
                // The time is read once, so the legacy and current producers report the same
                // timestamp.
                DateTime utcNow = _timeProvider.UtcNow;

                var transferResultEventProducer =
                    new LegacyTransferResultEventProducer(transfer.CorrelationId, utcNow, exception, _failureClassifier,
                        _logger);

                ReportLegacy(transfer, transferResultEventProducer);

                var transferResultEvent = new TransferResultEventProducer(transfer.CorrelationId, utcNow, exception,
                    _timestampsRepository, _failureClassifier, _logger);

                Report(transfer, transferResultEvent);
            });
        }

        private void ReportResult(ITransfer transfer, TransferResult result)
        {
            HandleException(() =>
            {
                // Unlike ReportException, both producers are built from the result and the failure
                // category repository rather than from an exception and the failure classifier;
                // the current producer also takes the timestamps repository.
                var transferResultEventProducer =
                    new LegacyTransferResultEventProducer(result, _failureCategoryRepository, _logger);

                ReportLegacy(transfer, transferResultEventProducer);

                var transferResultEvent =
                    new TransferResultEventProducer(result, _timestampsRepository, _failureCategoryRepository, _logger);

                Report(transfer, transferResultEvent);
            });
        }

        /// <summary>
        /// Catches every exception from reporting and logs it, so telemetry errors never propagate
        /// into the transfer flow. Because each caller runs its legacy and current steps in one
        /// action, an error in the legacy step also skips the current step.
        /// </summary>
        private void HandleException(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                _logger.Error(e, "Error occurred during sending transfer result telemetry.");
            }
        }

        /// <summary>
        /// Together with Report below, each outcome registers four one-time jobs: the legacy
        /// producer, the legacy combined producer, the current producer and the current combined
        /// producer.
        /// </summary>
        private void ReportLegacy(ITransfer transfer, IEventProducer transferResultEvent)
        {
            Report(transferResultEvent);

            ReportLegacyCombinedTransferResult(transfer, transferResultEvent);
        }

        private void Report(ITransfer transfer, IEventProducer transferResultEvent)
        {
            Report(transferResultEvent);

            ReportCombinedTransferResult(transfer, transferResultEvent);
        }

        private void ReportLegacyCombinedTransferResult(ITransfer transfer, IEventProducer transferResultEventProducer)
        {
            // Metric producers are requested again for each combined producer. After the result
            // producer is appended, only those implementing ILegacyEventProducer are kept, so a
            // result producer that does not implement it is dropped here.
            var combinedTransferResultEventProducer = new LegacyCombinedTransferResultEventProducer(
                _metricProducersProvider.CreateEventProducers(transfer)
                    .Concat(new[] { transferResultEventProducer })
                    .OfType<ILegacyEventProducer>()
                    .ToList(),
                _timeProvider.UtcNow);

            Report(combinedTransferResultEventProducer);
        }

        private void ReportCombinedTransferResult(ITransfer transfer, IEventProducer transferResultEventProducer)
        {
            // This is the complement of the legacy filter: every producer that is not an
            // ILegacyEventProducer is kept. Only this combined producer also receives the
            // MAX_WAIT_ON_TELEMETRY_ACTION limit.
            var combinedTransferResultEventProducer = new CombinedTransferResultEventProducer(
                _metricProducersProvider.CreateEventProducers(transfer)
                    .Concat(new[] { transferResultEventProducer })
                    .Where(x => !(x is ILegacyEventProducer))
                    .ToList(),
                _timeProvider.UtcNow,
                TelemetryConstants.MAX_WAIT_ON_TELEMETRY_ACTION);

            Report(combinedTransferResultEventProducer);
        }

        private void Report(IEventProducer eventProducer)
        {
            // Each producer is wrapped in a one-time job and registered with the engine that was
            // started in ExecuteTransferAsync.
            ITelemetryJob telemetryJob = _telemetryJobFactory.CreateOneTime(eventProducer);

            _telemetryEngine.Register(telemetryJob);
        }

        private async Task StopTelemetryAsync()
        {
            try
            {
                // TimeoutAfter bounds the stop by MAX_WAIT_ON_TELEMETRY, and only the resulting
                // TimeoutException is caught below.
                await _telemetryEngine.StopAsync()
                    .TimeoutAfter(TelemetryConstants.MAX_WAIT_ON_TELEMETRY)
                    .ConfigureAwait(false);
            }
            catch (TimeoutException e)
            {
                // The limit is written as TotalSeconds, so a two-minute limit appears as 120.
                _logger.Error(e,
                    string.Format("Failed to stop telemetry engine within the specified interval of {0} seconds.",
                        TelemetryConstants.MAX_WAIT_ON_TELEMETRY.TotalSeconds));
            }
        }
    }
}
