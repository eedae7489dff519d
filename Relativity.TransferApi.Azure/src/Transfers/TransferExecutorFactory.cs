/*
 * Builds the object graph for one Azure transfer and returns it as a TransferExecutor. It keeps
 * the shared subjects, aggregators and the status handler in fields so that Dispose can release
 * them. Enumeration statistics and bucket providers flow from the enumeration engine through
 * subjects to progress reporting and the status handler. HTTP statistics flow from
 * HttpRequestStatisticsUtils to the metric producers. The orchestrator is layered from the inside
 * out: the base orchestrator, then an optional quality-check wrapper, then a telemetry wrapper as
 * the outermost layer. The fields always hold the graph from the most recent CreateInternal call.
 */
using Relativity.TransferApi.Azure.Interfaces.Authentication;
using Relativity.TransferApi.Azure.Interfaces.Transfers;
using Relativity.TransferApi.Azure.ProgressReporting;
using Relativity.TransferApi.Azure.Toggles;
using Relativity.TransferApi.Core.Enumeration;
using Relativity.TransferApi.Core.Enumeration.Adapters;
using Relativity.TransferApi.Core.Enumeration.Dto;
using Relativity.TransferApi.Core.Interfaces.Dto;
using Relativity.TransferApi.Core.Interfaces.Enumeration;
using Relativity.TransferApi.Core.Interfaces.Telemetry;
using Relativity.TransferApi.Core.Interfaces.Telemetry.Metrics;
using Relativity.TransferApi.Core.Interfaces.Telemetry.Metrics.Export;
using Relativity.TransferApi.Core.Interfaces.Toggles;
using Relativity.TransferApi.Core.Interfaces.Transfers;
using Relativity.TransferApi.Core.Interfaces.Transfers.ProgressReporting;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Interfaces.Utility.Machine;
using Relativity.TransferApi.Core.QualityCheck;
using Relativity.TransferApi.Core.Telemetry;
using Relativity.TransferApi.Core.Telemetry.Metrics.Export;
using Relativity.TransferApi.Core.Telemetry.Providers;
using Relativity.TransferApi.Core.Transfers;
using Relativity.TransferApi.Core.Transfers.ProgressReporting;
using Relativity.TransferApi.Core.Utility;
using Relativity.TransferApi.Core.Utility.Machine;
using Relativity.TransferApi.Interfaces;
using Relativity.TransferApi.Interfaces.Dto;
using Relativity.TransferApi.Interfaces.Telemetry;
using Polly;
using Serilog;
using System;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using System.Reactive.Subjects;

namespace Relativity.TransferApi.Azure.Transfers
{
	internal class TransferExecutorFactory : ITransferExecutorFactory, IDisposable
	{
		private readonly ILogger _logger;

		/// <summary>
		/// These fields stay null until CreateInternal runs, which is why Dispose uses
		/// null-conditional calls.
		/// </summary>
		private Subject<IBucketsProvider> _bucketsSubject;
		private IEnumerationFactory _enumerationFactory;
		private Subject<EnumerationStatistic> _enumerationSubject;
		private Subject<HttpStatistics> _httpStatisticsObservable;
		private DisposableRepository<ITelemetrySink> _telemetrySinkRepository;
		private TransferProgressAggregator _transferProgressAggregator;
		private TransferStatusHandlerWithTelemetry _transferStatusHandlerWithTelemetry;

		public TransferExecutorFactory(ILogger logger)
		{
			_logger = logger;
		}

		/// <summary>
		/// All disposals share one try block. An exception from one member is logged and not
		/// rethrown, and the members after it are not disposed.
		/// </summary>
		public void Dispose()
		{
			try
			{
				_enumerationSubject?.Dispose();
				_transferStatusHandlerWithTelemetry?.Dispose();
				_transferProgressAggregator?.Dispose();
				_bucketsSubject?.Dispose();
				_httpStatisticsObservable?.Dispose();
				_telemetrySinkRepository?.Dispose();
			}
			catch (Exception e)
			{
				_logger.Error(e, "Exception occurred during transfer completion.");
			}
		}

		/// <summary>
		/// Creates ITransferExecutor obj
		/// </summary>
		/// <param name="correlationId">Correlation ID of the transfer</param>
		/// <param name="transferStatusHandler">The instance of<see cref="ITransferStatusHandler"/> used for updating the status, telemetry and data of the transfer.</param>
		/// <param name="transferOptions">The instance of<see cref="TransferOptions"/> used for specifying behavior of various transfer steps.</param>
		/// <param name="telemetrySinks">The collection of telemetry sinks. Please note that this implementation does not take ownership of telemetry sinks.</param>
		/// <param name="relativityContext">The instance of <see cref="RelativityContext"/> used by the context header in telemetry engine.</param>
		/// <param name="clientName">Transfer Client</param>
		/// <param name="enumerationFactory"><see cref="IEnumerationFactory"/></param>
		/// <param name="authenticationTokenGuardRepository"><see cref="IAuthenticationTokenGuardRepository"/></param>
		public ITransferExecutor Create(Guid correlationId,
		ITransferStatusHandler transferStatusHandler,
		TransferOptions transferOptions,
		IEnumerable<ITelemetrySink> telemetrySinks,
		RelativityContext relativityContext,
		string clientName,
		IToggleProvider toggleProvider,
		IEnumerationFactory enumerationFactory,
		IAuthenticationTokenGuardRepository authenticationTokenGuardRepository)
		{
			// Passes no optional dependencies, so CreateInternal builds every default collaborator
			// itself.
			return CreateInternal(correlationId, transferStatusHandler, transferOptions, telemetrySinks, relativityContext, clientName, toggleProvider, enumerationFactory, authenticationTokenGuardRepository);
		}

		/// <summary>
		/// The trailing optional parameters let a caller substitute collaborators. Each ??= builds
		/// the default only when the argument is null. An injected transferOrchestrator also skips
		/// CreateTransferOrchestrator, but it is still wrapped with quality check and telemetry
		/// below.
		/// </summary>
		internal ITransferExecutor CreateInternal(
			Guid correlationId,
			ITransferStatusHandler transferStatusHandler,
			TransferOptions transferOptions,
			IEnumerable<ITelemetrySink> telemetrySinks,
			RelativityContext relativityContext,
			string clientName,
			IToggleProvider toggleProvider,
			IEnumerationFactory enumerationFactory,
			IAuthenticationTokenGuardRepository authenticationTokenGuardRepository,
			ITelemetryEngine telemetryEngine = null,
			IEnumerationJobFactory enumerationJobFactory = null,
			ITelemetrySender telemetrySender = null,
			IPerformanceCounterFactory performanceCounterFactory = null,
			ITransferOrchestrator transferOrchestrator = null,
			IDriveInformationProviderFactory driveInformationProviderFactory = null)
		{
			_enumerationFactory = enumerationFactory;
			// The subjects must exist before the engines and the progress reporting that observe
			// or feed them are built below.
			_enumerationSubject = new Subject<EnumerationStatistic>();
			_bucketsSubject = new Subject<IBucketsProvider>();
			_httpStatisticsObservable = new Subject<HttpStatistics>();

			_transferProgressAggregator = CreateTransferProgressAggregator(correlationId, authenticationTokenGuardRepository);

			// Built before the sender and the telemetry engine because both take this same
			// repository.
			_telemetrySinkRepository = CreateTelemetrySinkRepository(telemetrySinks);

			performanceCounterFactory ??= new PerformanceCounterFactory(CrossPlatform.Instance);
			telemetrySender ??= new TelemetrySender(_logger, _telemetrySinkRepository);

			driveInformationProviderFactory ??= new DriveInformationProviderFactory(_logger, CrossPlatform.Instance);
			// Buffering of telemetry jobs follows the BufferedTelemetryFrequency given in the
			// caller's options.
			ITelemetryJobFactory telemetryJobFactory = new TelemetryJobFactory(_logger, telemetrySender, transferOptions.BufferedTelemetryFrequency);
			MetricProducersProvider telemetryItemProvider =
				CreateStartupTelemetryItemsProvider(TapiTimeProvider.Instance, relativityContext, performanceCounterFactory, clientName, driveInformationProviderFactory);
			// Besides the sink repository, the engine gets an extra sink that forwards metrics to
			// OpenTelemetry instruments.
			telemetryEngine ??= new TelemetryEngine(_logger, telemetryJobFactory, telemetryItemProvider, _telemetrySinkRepository, CreateMetricToOpenTelemetryMetricTransfer());

			// The transfer engine and the progress reporting share one aggregator, so progress
			// reported by the engine reaches the same aggregator that progress reporting reads.
			var transferEngine = new TransferEngine(_transferProgressAggregator);

			enumerationJobFactory ??= new EnumerationJobFactory(_enumerationFactory, TapiTimeProvider.Instance, _logger);

			IEnumerationEngine enumerationEngine = CreateEnumerationEngine(_enumerationSubject, _bucketsSubject, transferOptions);

			var transferDurationService = new TransferDurationService(_logger);

			// timestampsRepository is shared by the orchestrator, the telemetry wrapper and the
			// executor. transferFailures is shared by the summarizer, the status handler and the
			// telemetry wrapper. These two objects let the layers see the same timestamps and
			// failures.
			var timestampsRepository = new TimestampsRepository(TapiTimeProvider.Instance);
			var transferFailures = new TransferFailuresRepository();

			transferOrchestrator ??= CreateTransferOrchestrator(timestampsRepository, transferDurationService, transferEngine, enumerationEngine, enumerationJobFactory, transferFailures);

			// Wraps the caller's status handler with telemetry. It receives the orchestrator
			// before the quality-check and telemetry wrappers are applied, along with the bucket
			// providers subject.
			_transferStatusHandlerWithTelemetry = new TransferStatusHandlerWithTelemetry(_logger, transferStatusHandler, telemetryJobFactory, telemetryEngine, transferOrchestrator,
				TapiTimeProvider.Instance, transferFailures, _bucketsSubject);

			// The orchestrator is passed here as the source of final TransferResult notifications.
			// This is the unwrapped orchestrator, not the decorated one returned later.
			ProgressAggregatorFactory progressAggregatorFactory = CreateProgressReporting(
			 correlationId,
			 _transferStatusHandlerWithTelemetry,
			 transferDurationService,
			 _transferProgressAggregator,
			 _enumerationSubject,
			 transferOrchestrator,
			 _logger);
			// The quality check is applied before the telemetry wrapper, so the telemetry wrapper
			// sits outside it and observes its outcome.
			transferOrchestrator = IsQualityCheckEnabled(toggleProvider) ? CreateTransferOrchestratorWithQualityCheck(transferOrchestrator, _logger) : transferOrchestrator;
			transferOrchestrator = new TransferOrchestratorWithTelemetry(transferOrchestrator, telemetryEngine, telemetryJobFactory, TapiTimeProvider.Instance, timestampsRepository, telemetryItemProvider, new TransferFailureClassifier(), transferFailures, _logger);

			return new TransferExecutor(transferOrchestrator, progressAggregatorFactory, timestampsRepository);
		}

		/// <summary>
		/// Builds the sink that turns metrics into OpenTelemetry measurements through instruments
		/// tied to the Azure assembly information.
		/// </summary>
		private ITelemetrySink CreateMetricToOpenTelemetryMetricTransfer()
		{
			var telemetryOrchestratorMetricObserverFactory = new TelemetryMetricObserver(new InstrumentFactory(new AzureAssemblyInfoProvider(), _logger));
			var metricTransformer = new OpenTelemetryMetricTransformer(telemetryOrchestratorMetricObserverFactory, _logger);
			return metricTransformer;
		}

		/// <summary>
		/// Protected virtual, so a subclass can replace how progress aggregation is assembled. The
		/// result is handed straight to TransferExecutor.
		/// </summary>
		protected virtual ProgressAggregatorFactory CreateProgressReporting(
			Guid correlationId,
			ITransferStatusHandler transferStatusHandler,
			ITransferDurationService transferDurationService,
			TransferProgressAggregator transferProgressAggregator,
			IObservable<EnumerationStatistic> enumerationObservable,
			IObservable<TransferResult> finalResultObservable,
			ILogger logger)
		{
			var progressCalculationStrategy = new ProgressCalculationStrategy();
			var transferRateCalculationStrategyFactory = new AzureCurrentTransferRateCalculationStrategyFactory();
			var averageTransferRateCalculatorFactory = new AverageTransferRateCalculatorFactory(logger);
			// The same duration service and rate calculators feed both the progress factories and
			// the statistics processing. Their calculations therefore share one notion of elapsed
			// time.
			var progressFactoryFactory = new ProgressFactoryFactory(transferDurationService, progressCalculationStrategy, averageTransferRateCalculatorFactory);
			var statisticsProcessingFactory = new StatisticsProcessingFactory(correlationId, transferRateCalculationStrategyFactory, progressFactoryFactory, logger);

			var progressAggregatorLogger = new ProgressAggregatorLogger(logger, transferProgressAggregator, 10000u);

			var progressAggregatorFactory = new ProgressAggregatorFactory(
				transferStatusHandler, transferProgressAggregator, enumerationObservable, finalResultObservable, statisticsProcessingFactory, progressFactoryFactory, progressAggregatorLogger);
			return progressAggregatorFactory;
		}

		private static TransferOrchestratorWithQualityCheck CreateTransferOrchestratorWithQualityCheck(
			ITransferOrchestrator transferOrchestrator, ILogger logger)
		{
			// Gets its own TaskExecutor, separate from the one inside the base orchestrator.
			var pipelineFactory = new QualityCheckPipelineFactory(logger);
			var taskExecutor = new TaskExecutor(logger);
			var transferOrchestratorWithQualityChecks = new TransferOrchestratorWithQualityCheck(transferOrchestrator, pipelineFactory, taskExecutor, logger);
			return transferOrchestratorWithQualityChecks;
		}

		private static bool IsQualityCheckEnabled(IToggleProvider toggleProvider)
		{
			// The toggle is read once per CreateInternal call. Changing it later does not rewrap
			// an executor that already exists.
			bool result = toggleProvider.IsEnabled<QualityCheckFeature>();
			return result;
		}

		private static TransferProgressAggregator CreateTransferProgressAggregator(Guid correlationId,
			IAuthenticationTokenGuardRepository authenticationTokenGuardRepository)
		{
			// The aggregator buffers progress by time, using the interval from AzureConstants.
			TimeSpan bufferTime = TimeSpan.FromMilliseconds(AzureConstants.ProgressUpdateIntervalInMilliseconds);
			var timeBufferMethod = new TimeBufferMethod(bufferTime);

			var transferProgressAggregator = new TransferProgressAggregator(correlationId, timeBufferMethod, authenticationTokenGuardRepository);

			return transferProgressAggregator;
		}

		private ITransferOrchestrator CreateTransferOrchestrator(
			TimestampsRepository timestampsRepository,
			ITransferDurationService transferDurationService,
			ITransferEngine retryTransferEngine,
			IEnumerationEngine enumerationEngine,
			IEnumerationJobFactory enumerationJobFactory,
			IMostFrequentTransferFailureRepository mostFrequentFailureRepository)
		{
			// The verification strategies are handed to the manager in this order. The summarizer
			// then applies them to the data-movement results, together with the failure classifier
			// and the shared failure repository.
			var failedChunkAndEnumerationPromotionStrategy = new PromotingTransferOverEnumerationResultVerificationStrategy(_logger);
			var enumerationPromotionStrategy = new PromoteEnumerationWhenItsBiggerResultVerificationStrategy(_logger);
			var dataMovementResultVerificationStrategyManager = new DataMovementResultVerificationStrategyManager(
				failedChunkAndEnumerationPromotionStrategy, enumerationPromotionStrategy);
			var transferFailureClassifier = new TransferFailureClassifier();
			var transferSummarizer =
				new TransferSummarizer(transferDurationService, dataMovementResultVerificationStrategyManager, mostFrequentFailureRepository, transferFailureClassifier);
			var taskExecutor = new TaskExecutor(_logger);
			// Feeds the HTTP statistics subject that CreateStartupTelemetryItemsProvider also
			// passes to the metric producers. Request statistics recorded during the transfer
			// therefore reach telemetry.
			var httpRequestStatisticsUtils = new HttpRequestStatisticsUtils(_logger, HttpStatisticsContext.Instance, _httpStatisticsObservable);
			var transferOrchestrator = new TransferOrchestrator(_logger, retryTransferEngine, enumerationEngine, timestampsRepository, transferSummarizer, taskExecutor, enumerationJobFactory, httpRequestStatisticsUtils);

			return transferOrchestrator;
		}

		private MetricProducersProvider CreateStartupTelemetryItemsProvider(
			ITimeProvider timeProvider,
			RelativityContext relativityContext,
			IPerformanceCounterFactory performanceCounterFactory,
			string clientName,
			IDriveInformationProviderFactory driveInformationProviderFactory)
		{
			// Combines the machine, Transfer API and transfer context providers with hardware
			// metric producers. The result describes the run in startup telemetry.
			var machineContextProvider =
				new MachineContextProvider(_logger, CrossPlatform.Instance, new NetworkInterfaceInfoProvider(), driveInformationProviderFactory);

			var transferApiContextProvider = new TransferApiContextProvider(new AzureAssemblyInfoProvider(), clientName);
			var transferContextProvider = new TransferContextProvider(new RootLocationProvider(_logger));

			var hardwareMetricProducersProvider = new HardwareMetricProducersProvider(timeProvider, new CurrentProcessInfoProvider(), performanceCounterFactory, _logger);
			var metricProducersProvider = new MetricProducersProvider(hardwareMetricProducersProvider, machineContextProvider, transferApiContextProvider, transferContextProvider,
				timeProvider, relativityContext, _httpStatisticsObservable);

			return metricProducersProvider;
		}

		private IEnumerationEngine CreateEnumerationEngine(IObserver<EnumerationStatistic> enumerationSubject, IObserver<IBucketsProvider> bucketsSubject, TransferOptions transferOptions)
		{
			// The inner engine publishes to the enumeration and bucket observers. The outer
			// wrapper retries it using the caller's RetryPolicy after adapting it to a Polly async
			// policy.
			IEnumerationEngine enumerationEngine = new EnumerationEngine(enumerationSubject, bucketsSubject);

			var policyAdapter = new EnumerationRetryPolicyAdapter(_logger);
			IAsyncPolicy retryPolicy = policyAdapter.AdaptToAsyncPolicy(transferOptions.RetryPolicy);

			IEnumerationEngine enumerationEngineRetryPolicy = new EnumerationEngineWithRetryPolicy(enumerationEngine, retryPolicy);

			return enumerationEngineRetryPolicy;
		}

		private static DisposableRepository<ITelemetrySink> CreateTelemetrySinkRepository(IEnumerable<ITelemetrySink> telemetrySinks)
		{
			var telemetrySinkRepository = new TelemetrySinkRepository();
			// Sinks are added in enumeration order. An empty sequence yields an empty repository,
			// while a null sequence throws when iterated.
			foreach (ITelemetrySink telemetrySink in telemetrySinks)
			{
				telemetrySinkRepository.Add(telemetrySink);
			}
			return telemetrySinkRepository;
		}
	}
}
