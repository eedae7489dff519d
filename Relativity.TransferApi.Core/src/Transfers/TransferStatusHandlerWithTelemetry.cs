/*
 * Wraps the client's status handler so that failures and statistics also feed telemetry, while
 * transferred and skipped elements go straight to the client's own reporters. A failed element
 * passes through the failure repository and, when the repository accepts it, through a subject
 * that drives the failed-item event producers. Statistics go first to the client and then to a
 * subject read by the metric and statistics event producers. All telemetry jobs are built and
 * registered from the constructor.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using Relativity.TransferApi.Core.Interfaces.Enumeration;
using Relativity.TransferApi.Core.Interfaces.Telemetry;
using Relativity.TransferApi.Core.Interfaces.Transfers.ProgressReporting;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Logging;
using Relativity.TransferApi.Core.Telemetry.Producers;
using Relativity.TransferApi.Core.Telemetry.Producers.ProgressReporting;
using Relativity.TransferApi.Core.Utility;
using Relativity.TransferApi.Interfaces;
using Relativity.TransferApi.Interfaces.Dto;
using Serilog;
using ILogger = Serilog.ILogger;

namespace Relativity.TransferApi.Core.Transfers
{
	internal class TransferStatusHandlerWithTelemetry : ITransferStatusHandler, IDisposable
	{
		private readonly ILogger _logger;

		private readonly Subject<TransferStatistics> _statisticsSubject;

		private readonly Subject<TransferElementState> _failedElementStateSubject;

		private readonly ITelemetryEngine _telemetryEngine;

		private readonly ITelemetryJobFactory _telemetryJobFactory;

		private readonly ITransferStatusHandler _transferStatusHandlerFromClient;

		private readonly IObservable<Enumeration.Dto.EnumerationResult> _enumerationResultObservable;

		private readonly ITimeProvider _timeProvider;

		private readonly ITransferFailureRepository _transferFailureRepository;

		private readonly IObservable<IBucketsProvider> _bucketsObservable;

		public TransferStatusHandlerWithTelemetry(
			ILogger logger,
			ITransferStatusHandler transferStatusHandlerFromClient,
			ITelemetryJobFactory telemetryJobFactory,
			ITelemetryEngine telemetryEngine,
			IObservable<Enumeration.Dto.EnumerationResult> enumerationResultObservable,
			ITimeProvider timeProvider,
			ITransferFailureRepository transferFailureRepository,
			IObservable<IBucketsProvider> bucketsObservable)
		{
			_logger = logger;
			_transferStatusHandlerFromClient = transferStatusHandlerFromClient;
			_telemetryJobFactory = telemetryJobFactory;
			_telemetryEngine = telemetryEngine;
			_statisticsSubject = new Subject<TransferStatistics>();
			_failedElementStateSubject = new Subject<TransferElementState>();
			_enumerationResultObservable = enumerationResultObservable;
			_timeProvider = timeProvider;
			_transferFailureRepository = transferFailureRepository;
			_bucketsObservable = bucketsObservable;

			// Only failures and statistics are intercepted; the other two reporters are the
			// client's own objects, so telemetry never sees succeeded or skipped elements.
			FailedElementReporter = new SynchronousProgress<TransferElementState>(OnItemFailed);
			StatisticsReporter = new SynchronousProgress<TransferStatistics>(OnStatistics);
			TransferredElementReporter = _transferStatusHandlerFromClient.TransferredElementReporter;
			SkippedElementReporter = _transferStatusHandlerFromClient.SkippedElementReporter;

			// Runs last, after both subjects and all injected fields are set, because every
			// producer is built around them.
			InitializeTelemetry();
		}

		private void OnItemFailed(TransferElementState failedElementState)
		{
			// The client hears of every failure, but only failures whose exception TryAdd accepts
			// reach the failed-item telemetry.
			if (_transferFailureRepository.TryAdd(failedElementState.Exception))
			{
				_failedElementStateSubject.OnNext(failedElementState);
			}

			_transferStatusHandlerFromClient.FailedElementReporter.Report(failedElementState);
		}

		/// <summary>
		/// After this, a statistics report or an accepted failure would call OnNext on a disposed
		/// Subject, which throws ObjectDisposedException.
		/// </summary>
		public void Dispose()
		{
			_statisticsSubject.Dispose();
			_failedElementStateSubject.Dispose();
		}

		public IProgress<TransferStatistics> StatisticsReporter { get; }

		public IProgress<TransferElementState> FailedElementReporter { get; }

		public IProgress<TransferElementState> SkippedElementReporter { get; }

		public IProgress<TransferElementState> TransferredElementReporter { get; }

		/// <summary>
		/// Registers the buffered metric jobs, then the one-time event jobs, then the direct event
		/// jobs. The producer lists are lazy, so each producer is built just before its job. A
		/// throw anywhere stops the remaining registrations and leaves the earlier ones in place.
		/// It is only logged as a warning, so a telemetry error does not fail construction of the
		/// handler.
		/// </summary>
		private void InitializeTelemetry()
		{
			try
			{
				foreach (IMetricProducer metricProducer in GetMetricProducers())
				{
					CreateAndRegisterBufferedTelemetryJob(metricProducer);
				}

				foreach (IEventProducer eventProducer in GetOneTimeEventProducers())
				{
					CreateAndRegisterTelemetryJob(eventProducer);
				}

				foreach (IEventProducer directEventProducer in GetEventProducers())
				{
					CreateAndRegisterDirectEventTelemetryJob(directEventProducer);
				}
			}
			catch (Exception ex)
			{
				_logger.Warning(ex, $"Error during telemetry initialization: {ex.Message}");
			}
		}

		/// <summary>
		/// Each of these is registered through CreateOneTime; three of them also combine the
		/// enumeration result stream, and one the bucket stream, with the statistics subject.
		/// </summary>
		private IEnumerable<IEventProducer> GetOneTimeEventProducers()
		{
			yield return new TotalRequestedBytesTransferStatisticsEventProducer(_statisticsSubject);
			yield return new TotalRequestedItemsTransferStatisticsEventProducer(_statisticsSubject);
			yield return new TotalRequestedEmptyDirectoriesStatisticsEventProducer(_enumerationResultObservable, _statisticsSubject, _timeProvider);
			yield return new EnumerationResultEventProducer(_enumerationResultObservable, _statisticsSubject, _bucketsObservable, _timeProvider);
		}

		/// <summary>
		/// Both producers read the same failed-element subject and are registered as direct event
		/// jobs, so each accepted failure reaches both.
		/// </summary>
		private IEnumerable<IEventProducer> GetEventProducers()
		{
			yield return new ItemFailedEventProducer(_failedElementStateSubject);
			yield return new LegacyItemFailedEventProducer(_failedElementStateSubject);
		}

		private void CreateAndRegisterBufferedTelemetryJob(IMetricProducer metricProducer)
		{
			ITelemetryJob job = _telemetryJobFactory.CreateDefault(metricProducer);
			_telemetryEngine.Register(job);
		}

		private void CreateAndRegisterDirectEventTelemetryJob(IEventProducer eventProducer)
		{
			ITelemetryJob job = _telemetryJobFactory.CreateDirectEventJob(eventProducer);
			_telemetryEngine.Register(job);
		}

		private void CreateAndRegisterTelemetryJob(IEventProducer eventProducer)
		{
			ITelemetryJob job = _telemetryJobFactory.CreateOneTime(eventProducer);
			_telemetryEngine.Register(job);
		}

		/// <summary>
		/// Nine producers, each registered through CreateDefault; all except the fragmentation
		/// producer read only the statistics subject.
		/// </summary>
		private IEnumerable<IMetricProducer> GetMetricProducers()
		{
			yield return new CurrentTransferredBytesTransferStatisticsMetricProducer(_statisticsSubject);
			yield return new CurrentTransferredItemsTransferStatisticsMetricProducer(_statisticsSubject);
			yield return new CurrentSkippedItemsTransferStatisticsMetricProducer(_statisticsSubject);
			yield return new CurrentFailedItemsTransferStatisticsMetricProducer(_statisticsSubject);
			yield return new EstimatedTimeTransferStatisticsMetricProducer(_statisticsSubject);
			yield return new AverageTransferRateTransferStatisticsMetricProducer(_statisticsSubject);
			yield return new CurrentTransferRateTransferStatisticsMetricProducer(_statisticsSubject);
			yield return new PercentageProgressTransferStatisticsMetricProducer(_statisticsSubject);
			yield return new DatasetFragmentationMetricProducer(_bucketsObservable, _statisticsSubject, _timeProvider);
		}

		/// <summary>
		/// The client gets each update before any telemetry producer does, so an exception raised
		/// downstream of the subject still leaves the client informed.
		/// </summary>
		private void OnStatistics(TransferStatistics statistics)
		{
			_transferStatusHandlerFromClient.StatisticsReporter.Report(statistics);
			_statisticsSubject.OnNext(statistics);
		}
	}
}
