/*
 * Assembles the pipeline for uploading a directory, registering seven step factories that share
 * request.TransferJobId and the injected services. Registration order is: register the upload job,
 * get the storage path, transfer, report completion, synchronize, summarize, clean up. Steps are
 * built lazily by the base resolver when resolved by type name.
 */
using CallaRo.Azure.Interfaces;
using CallaRo.Azure.Interfaces.Pipelines;
using CallaRo.Azure.Interfaces.Transfer;
using CallaRo.Azure.Interfaces.Transfer.Tapi.ProgressAdapters;
using CallaRo.Azure.Pipelines.Common.Validators.Factories;
using CallaRo.Azure.Pipelines.Steps;
using CallaRo.Azure.Transfer;
using CallaRo.Core.Interfaces.Backend.Connectors;
using CallaRo.Core.Transfer.Job;
using Relativity.TransferApi.Interfaces.Journal;
using Serilog;

namespace CallaRo.Azure.Pipelines.Resolvers
{
	internal sealed class UploadDirectoryStepResolver : StepResolverBase
	{
		public UploadDirectoryStepResolver(UploadDirectoryJobRequest request, ITransferServiceConnector transferServiceConnector,
			IStoragePathProvider storagePathProvider, IPathToNodeConverter pathToNodeConverter, ITapiProgressObservableFactory tapiProgressObservableFactory,
			ITapiClientFactory tapiClientFactory, ITapiTransferResultAdapter tapiTransferResultAdapter,  ITransferJobSummarizer transferJobSummarizer,
			IJobUpdateForTransferAdapterFactory jobUpdateForTransferAdapterFactory, IJournalStorageCleaner journalCleaner, ILogger logger)
		{
			// Uploads use ExistingUploadJobValidatorFactory for registration, the same factory
			// that the file and items upload resolvers use.
			this.AddStep(() => new RegisterUploadTransferJobStep(request, transferServiceConnector, new ExistingUploadJobValidatorFactory(), logger));
			this.AddStep(() => new GetStoragePathStep(request.TransferJobId, storagePathProvider, logger));
			this.AddStep(() => new UploadDirectoryStep(request, pathToNodeConverter, tapiProgressObservableFactory, tapiClientFactory, tapiTransferResultAdapter, jobUpdateForTransferAdapterFactory, logger));
			this.AddStep(() => new ReportTapiTransferCompletionStep(request.TransferJobId, transferServiceConnector, logger));
			// Synchronization comes after completion reporting here, the reverse of the download
			// resolvers, which place it before the transfer.
			this.AddStep(() => new SynchronizationStep(request.TransferJobId, logger));
			this.AddStep(() => new SummarizeTransferStep(request.TransferJobId, transferJobSummarizer, logger));
			this.AddStep(() => new CleanUpStep(request.TransferJobId, journalCleaner, logger));
		}
	}
}
