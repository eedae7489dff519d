/*
 * Assembles the pipeline for downloading one file, registering the same seven step types in the
 * same order as the directory download, except that the register and transfer steps are the file
 * variants. Each step is created lazily from a captured lambda when the base resolver resolves it,
 * and all of them share request.TransferJobId.
 */
using System.Diagnostics.CodeAnalysis;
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
	[ExcludeFromCodeCoverage]
	internal sealed class DownloadFileStepResolver : StepResolverBase
	{
		public DownloadFileStepResolver(DownloadFileJobRequest request, ITransferServiceConnector transferServiceConnector,
			IStoragePathProvider storagePathProvider, IPathToNodeConverter pathToNodeConverter, ITapiProgressObservableFactory tapiProgressObservableFactory,
			ITapiClientFactory tapiClientFactory, ITapiTransferResultAdapter tapiTransferResultAdapter, ITransferJobSummarizer transferJobSummarizer,
			IJobUpdateForTransferAdapterFactory jobUpdateForTransferAdapterFactory, IJournalStorageCleaner journalCleaner, ILogger logger)
		{
			// ExistingFileDownloadJobValidatorFactory is passed in place of the directory one, and
			// a new instance is made each time this step is resolved.
			this.AddStep(() => new RegisterDownloadFileTransferJobStep(request, transferServiceConnector, new ExistingFileDownloadJobValidatorFactory(), logger));
			this.AddStep(() => new GetStoragePathStep(request.TransferJobId, storagePathProvider, logger));
			// Synchronization is registered before the transfer step here, whereas the upload
			// resolvers register it after completion reporting.
			this.AddStep(() => new SynchronizationStep(request.TransferJobId, logger));
			this.AddStep(() => new DownloadFileStep(request, pathToNodeConverter, tapiProgressObservableFactory, tapiClientFactory, tapiTransferResultAdapter, jobUpdateForTransferAdapterFactory, logger));
			this.AddStep(() => new ReportTapiTransferCompletionStep(request.TransferJobId, transferServiceConnector, logger));
			this.AddStep(() => new SummarizeTransferStep(request.TransferJobId, transferJobSummarizer, logger));
			this.AddStep(() => new CleanUpStep(request.TransferJobId, journalCleaner, logger));
		}
	}
}
