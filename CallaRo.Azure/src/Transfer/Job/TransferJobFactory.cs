/*
 * Builds transfer jobs for each supported operation kind from collaborators created once per
 * factory. The constructor creates one transfer-service connector for the workspace, plus the
 * path, progress and result helpers that every job reuses. The same progress-steps repository goes
 * to those helpers and to every TransferJob built here. Each Create method assembles a journal
 * stream provider, a TAPI client factory with its own telemetry sink, a job-update adapter factory
 * and an operation-specific step resolver. CreateTransferJob then wraps the resolver in a
 * PipelineFactory and a TransferJob. Cloud upload needs only the connector, the result provider
 * and the logger.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using CallaRo.Azure.Clients;
using CallaRo.Azure.Interfaces;
using CallaRo.Azure.Pipelines;
using CallaRo.Azure.Pipelines.Resolvers;
using CallaRo.Azure.Transfer.Tapi;
using CallaRo.Azure.Transfer.Tapi.ProgressAdapters;
using CallaRo.Azure.Utility;
using CallaRo.Core.Interfaces.Backend.Connectors;
using CallaRo.Core.Interfaces.ProgressReporting;
using CallaRo.Core.Logging;
using CallaRo.Core.Logging.Authentication;
using CallaRo.Core.Transfer.Job;
using CallaRo.Interfaces.Authentication;
using CallaRo.Interfaces.Options;
using CallaRo.TelemetrySinks.OpenTelemetry;
using Relativity.TransferApi.Azure.Journal;
using Relativity.TransferApi.Interfaces.Telemetry;
using Serilog;

// ReSharper disable once CheckNamespace
namespace CallaRo.Azure.Transfer.Job
{
	[ExcludeFromCodeCoverage]
	internal class TransferJobFactory
	{
		private readonly AzureStorageDirectoryPathProvider _azureStoragePathProvider;
		private readonly string _clientName;
		private readonly Configuration _configuration;
		private readonly TransferJobResultProvider _jobResultProvider;
		private readonly ILogger _logger;
		private readonly PathToNodeConverter _pathToNodeConverter;
		private readonly IProgressStepsRepository _progressStepsRepository;
		private readonly ILogger _tapiLogger;
		private readonly TapiProgressObservableFactory _tapiProgressObservableFactory;
		private readonly TapiTransferResultAdapter _tapiTransferResultAdapter;
		private readonly IOpenTelemetrySinkFactory _telemetrySinkFactory;
		private readonly ITransferServiceConnector _transferServiceConnector;
		private readonly int _workspaceId;

		public TransferJobFactory(
			IRelativityAuthenticationProvider relativityAuthenticationProvider,
			LoggerFactory loggerFactory,
			IOpenTelemetrySinkFactory telemetrySinkFactory,
			IProgressStepsRepository progressStepsRepository,
			Configuration configuration,
			string clientName,
			int workspaceId)
		{
			_telemetrySinkFactory = telemetrySinkFactory;
			_logger = loggerFactory.TransferSdkLogger;
			_tapiLogger = loggerFactory.TapiLogger;
			_progressStepsRepository = progressStepsRepository;
			_configuration = configuration;
			_clientName = clientName;
			_workspaceId = workspaceId;
			// The connector is built once and passed to every resolver, every client factory and
			// the Azure storage path provider, so all jobs from this factory use the same
			// workspace connection.
			_transferServiceConnector = TransferServiceConnectorBuilder.CreateTransferServiceConnector(
				_logger,
				relativityAuthenticationProvider,
				_workspaceId);
			_tapiProgressObservableFactory = new TapiProgressObservableFactory();
			// The result provider and the TAPI result adapter share the repository passed in,
			// which is the same one each TransferJob upserts its steps into.
			_jobResultProvider = new TransferJobResultProvider(_progressStepsRepository);
			_pathToNodeConverter = new PathToNodeConverter(_logger);
			_azureStoragePathProvider = new AzureStorageDirectoryPathProvider(_transferServiceConnector);
			_tapiTransferResultAdapter = new TapiTransferResultAdapter(_progressStepsRepository);
		}

		public ITransferJob CreateUploadDirectory(UploadDirectoryJobRequest request)
		{
			// The journal provider, client factory and adapter factory are new for each call, and
			// only the helpers built in the constructor are shared between jobs.
			var journalProvider = CreateJournalProvider(request.TransferOptions);
			var factory = CreateTapiClientFactory(request, _transferServiceConnector, journalProvider);
			// Upload directory and upload file both pass DestinationForUpload, and this adapter
			// type is the only way they differ from the download variants in building the adapter
			// factory.
			var adapterFactory = CreateJobUpdateForTransferAdapterFactory(
				request,
				JobUpdateAdapterType.DestinationForUpload);

			var resolver = new UploadDirectoryStepResolver(
				request,
				_transferServiceConnector,
				_azureStoragePathProvider,
				_pathToNodeConverter,
				_tapiProgressObservableFactory,
				factory,
				_tapiTransferResultAdapter,
				_jobResultProvider,
				adapterFactory,
				journalProvider,
				_logger);
			return CreateTransferJob(request, resolver);
		}

		public ITransferJob CreateUploadFile(UploadFileJobRequest request)
		{
			var journalProvider = CreateJournalProvider(request.TransferOptions);
			var factory = CreateTapiClientFactory(request, _transferServiceConnector, journalProvider);
			var adapterFactory = CreateJobUpdateForTransferAdapterFactory(
				request,
				JobUpdateAdapterType.DestinationForUpload);
			var resolver = new UploadFileStepResolver(
				request,
				_transferServiceConnector,
				_azureStoragePathProvider,
				_pathToNodeConverter,
				_tapiProgressObservableFactory,
				factory,
				_tapiTransferResultAdapter,
				_jobResultProvider,
				adapterFactory,
				journalProvider,
				_logger);
			return CreateTransferJob(request, resolver);
		}

		public ITransferJob CreateUploadItems(UploadItemsJobRequest request)
		{
			// Items requests expose their options as Options rather than TransferOptions.
			var journalProvider = CreateJournalProvider(request.Options);
			var factory = CreateTapiClientFactory(request, _transferServiceConnector, journalProvider);
			// The multiple-items adapter factory is built directly with
			// SourceAndDestinationForUpload, because the helper method accepts only single-item
			// requests.
			var adapterFactory = new JobUpdateForMultipleItemsTransferAdapterFactory(
				request,
				JobUpdateAdapterType.SourceAndDestinationForUpload);
			var resolver = new UploadItemsStepResolver(
				request,
				_transferServiceConnector,
				_azureStoragePathProvider,
				_pathToNodeConverter,
				_tapiProgressObservableFactory,
				factory,
				_tapiTransferResultAdapter,
				_jobResultProvider,
				adapterFactory,
				journalProvider,
				_logger);
			// Overload resolution on the request's static type decides which CreateTransferJob
			// runs, and so which TransferJob constructor is used.
			return CreateTransferJob(request, resolver);
		}

		public ITransferJob CreateDownloadDirectory(DownloadDirectoryJobRequest request)
		{
			var journalProvider = CreateJournalProvider(request.TransferOptions);
			var factory = CreateTapiClientFactory(request, _transferServiceConnector, journalProvider);
			// Download directory and download file each pass their own adapter type, unlike the
			// two uploads, which share one.
			var adapterFactory = CreateJobUpdateForTransferAdapterFactory(
				request,
				JobUpdateAdapterType.SourceForDownloadDirectory);
			var resolver = new DownloadDirectoryStepResolver(
				request,
				_transferServiceConnector,
				_azureStoragePathProvider,
				_pathToNodeConverter,
				_tapiProgressObservableFactory,
				factory,
				_tapiTransferResultAdapter,
				_jobResultProvider,
				adapterFactory,
				journalProvider,
				_logger);
			return CreateTransferJob(request, resolver);
		}

		public ITransferJob CreateDownloadFile(DownloadFileJobRequest request)
		{
			var journalProvider = CreateJournalProvider(request.TransferOptions);
			var factory = CreateTapiClientFactory(request, _transferServiceConnector, journalProvider);
			var adapterFactory = CreateJobUpdateForTransferAdapterFactory(
				request,
				JobUpdateAdapterType.SourceForDownloadFile);
			var resolver = new DownloadFileStepResolver(
				request,
				_transferServiceConnector,
				_azureStoragePathProvider,
				_pathToNodeConverter,
				_tapiProgressObservableFactory,
				factory,
				_tapiTransferResultAdapter,
				_jobResultProvider,
				adapterFactory,
				journalProvider,
				_logger);
			return CreateTransferJob(request, resolver);
		}

		public ITransferJob CreateCloudUpload(CloudUploadRequest request)
		{
			// Cloud upload skips journaling, TAPI clients and job-update adapters, so its resolver
			// gets only the connector, the result provider and the logger.
			var resolver = new CloudUploadStepResolver(
				request,
				_transferServiceConnector,
				_jobResultProvider,
				_logger);
			return CreateTransferJob(request, resolver);
		}

		/// <summary>
		/// The three overloads are identical apart from the request type, which selects the
		/// TransferJob constructor and therefore the job's Source and Name.
		/// </summary>
		private TransferJob CreateTransferJob(TransferSingleItemRequest request, StepResolverBase resolver)
		{
			var factory = new PipelineFactory(resolver, _logger);

			return new TransferJob(request, factory, _progressStepsRepository);
		}

		private TransferJob CreateTransferJob(TransferItemsRequest request, StepResolverBase resolver)
		{
			var factory = new PipelineFactory(resolver, _logger);

			return new TransferJob(request, factory, _progressStepsRepository);
		}

		private TransferJob CreateTransferJob(CloudUploadRequest request, StepResolverBase resolver)
		{
			var factory = new PipelineFactory(resolver, _logger);

			return new TransferJob(request, factory, _progressStepsRepository);
		}

		private static JobUpdateForTransferAdapterFactory CreateJobUpdateForTransferAdapterFactory(
			TransferSingleItemRequest request,
			JobUpdateAdapterType adapterType)
		{
			var adapterFactory = new JobUpdateForTransferAdapterFactory(
				request,
				adapterType);
			return adapterFactory;
		}

		private TapiClientFactory CreateTapiClientFactory(
			TransferRequest request,
			ITransferServiceConnector transferServiceConnector,
			FileJournalStreamProvider fileJournalStreamProvider)
		{
			// A fresh telemetry sink is created for each client factory, keyed by the request's
			// job id.
			var telemetrySink = CreateTelemetrySink(request.TransferJobId);

			return new TapiClientFactory(
				_tapiLogger,
				request.TransferJobId,
				transferServiceConnector,
				telemetrySink,
				_clientName,
				fileJournalStreamProvider,
				_configuration.InstanceIdentifier);
		}

		private ITelemetrySink CreateTelemetrySink(Guid transferJobId)
		{
			var eventAttributes = CreateEventAttributes();
			return _telemetrySinkFactory.Create(_configuration, _logger, transferJobId, eventAttributes);
		}

		private Dictionary<string, object> CreateEventAttributes()
		{
			// "transfer_sdk.used" is always set to true, and "r1.source.id" is added only when
			// InstanceIdentifier is not null. For example, a null identifier yields a one-entry
			// dictionary.
			Dictionary<string, object> eventAttributes = new Dictionary<string, object>()
			{
				{"transfer_sdk.used", true},
			};

			if (_configuration.InstanceIdentifier != null)
			{
				eventAttributes.Add("r1.source.id", _configuration.InstanceIdentifier);
			}

			return eventAttributes;
		}

		private FileJournalStreamProvider CreateJournalProvider(OptionsBase options)
		{
			// A null JournalPath uses the provider constructor without a path, and any other value
			// is passed through as the journal location.
			return options.JournalPath == null
				? new FileJournalStreamProvider(_tapiLogger)
				: new FileJournalStreamProvider(_tapiLogger, options.JournalPath);
		}
	}
}
