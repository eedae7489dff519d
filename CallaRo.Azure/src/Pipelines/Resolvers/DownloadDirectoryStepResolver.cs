/*
 * Assembles the pipeline for downloading a directory by registering seven step factories with the
 * base resolver, each bound to this request's TransferJobId and the injected services.
 * Registration order is: register the job, get the storage path, synchronize, transfer, report
 * completion, summarize, clean up. Nothing is built here; each lambda captures the constructor
 * arguments and creates its step only when the base class resolves it by type name.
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
	internal sealed class DownloadDirectoryStepResolver : StepResolverBase
	{
		public DownloadDirectoryStepResolver(DownloadDirectoryJobRequest request, ITransferServiceConnector transferServiceConnector,
			IStoragePathProvider storagePathProvider, IPathToNodeConverter pathToNodeConverter, ITapiProgressObservableFactory tapiProgressObservableFactory,
			ITapiClientFactory tapiClientFactory, ITapiTransferResultAdapter tapiTransferResultAdapter, ITransferJobSummarizer transferJobSummarizer,
			IJobUpdateForTransferAdapterFactory jobUpdateForTransferAdapterFactory, IJournalStorageCleaner journalCleaner, ILogger logger)
		{
			// The directory-download validator factory is created anew inside the lambda each time
			// this step is resolved, unlike the injected services, which are shared across steps.
			this.AddStep(() => new RegisterDownloadDirectoryTransferJobStep(request, transferServiceConnector, new ExistingDirectoryDownloadJobValidatorFactory(), logger));
			this.AddStep(() => new GetStoragePathStep(request.TransferJobId, storagePathProvider, logger));
			this.AddStep(() => new SynchronizationStep(request.TransferJobId, logger));
			this.AddStep(() => new DownloadDirectoryStep(request, pathToNodeConverter, tapiProgressObservableFactory, tapiClientFactory, tapiTransferResultAdapter, jobUpdateForTransferAdapterFactory, logger));
			this.AddStep(() => new ReportTapiTransferCompletionStep(request.TransferJobId, transferServiceConnector, logger));
			this.AddStep(() => new SummarizeTransferStep(request.TransferJobId, transferJobSummarizer, logger));
			this.AddStep(() => new CleanUpStep(request.TransferJobId, journalCleaner, logger));
		}
	}
}
