/*
 * Assembles the pipeline for uploading a set of items, registering seven step factories in the
 * same order as the other upload resolvers: register, storage path, transfer, report completion,
 * synchronize, summarize, clean up. Each step is built lazily on resolution and shares
 * request.TransferJobId.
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
	internal sealed class UploadItemsStepResolver : StepResolverBase
	{
		public UploadItemsStepResolver(UploadItemsJobRequest request, ITransferServiceConnector transferServiceConnector,
			IStoragePathProvider storagePathProvider, IPathToNodeConverter pathToNodeConverter, ITapiProgressObservableFactory tapiProgressObservableFactory,
			ITapiClientFactory tapiClientFactory, ITapiTransferResultAdapter tapiTransferResultAdapter, ITransferJobSummarizer transferJobSummarizer,
			IJobUpdateForTransferAdapterFactory jobUpdateForTransferAdapterFactory, IJournalStorageCleaner journalCleaner, ILogger logger)
		{
			// Item uploads reuse RegisterUploadTransferJobStep and
			// ExistingUploadJobValidatorFactory, so their registration gets the same validator
			// factory as file and directory uploads.
			this.AddStep(() => new RegisterUploadTransferJobStep(request, transferServiceConnector, new ExistingUploadJobValidatorFactory(), logger));
			this.AddStep(() => new GetStoragePathStep(request.TransferJobId, storagePathProvider, logger));
			// UploadItemsStep takes its arguments in a different order from the other transfer
			// steps, with the client factory first and the path converter last.
			this.AddStep(() => new UploadItemsStep(request, tapiClientFactory, tapiProgressObservableFactory, tapiTransferResultAdapter, jobUpdateForTransferAdapterFactory, logger, pathToNodeConverter));
			this.AddStep(() => new ReportTapiTransferCompletionStep(request.TransferJobId, transferServiceConnector, logger));
			this.AddStep(() => new SynchronizationStep(request.TransferJobId, logger));
			this.AddStep(() => new SummarizeTransferStep(request.TransferJobId, transferJobSummarizer, logger));
			this.AddStep(() => new CleanUpStep(request.TransferJobId, journalCleaner, logger));
		}
	}
}
