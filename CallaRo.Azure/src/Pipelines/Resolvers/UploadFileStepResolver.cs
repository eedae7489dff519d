/*
 * Assembles the pipeline for uploading one file with the same seven-step registration order as the
 * directory upload, differing only in using UploadFileStep for the transfer. Each factory captures
 * the request and services and creates its step only when the base resolver resolves it by type
 * name, all keyed to request.TransferJobId.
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
	internal sealed class UploadFileStepResolver : StepResolverBase
	{
		public UploadFileStepResolver(UploadFileJobRequest request, ITransferServiceConnector transferServiceConnector,
			IStoragePathProvider storagePathProvider, IPathToNodeConverter pathToNodeConverter, ITapiProgressObservableFactory tapiProgressObservableFactory,
			ITapiClientFactory tapiClientFactory, ITapiTransferResultAdapter tapiTransferResultAdapter, ITransferJobSummarizer transferJobSummarizer,
			IJobUpdateForTransferAdapterFactory jobUpdateForTransferAdapterFactory, IJournalStorageCleaner journalCleaner, ILogger logger)
		{
			this.AddStep(() => new RegisterUploadTransferJobStep(request, transferServiceConnector, new ExistingUploadJobValidatorFactory(), logger));
			this.AddStep(() => new GetStoragePathStep(request.TransferJobId, storagePathProvider, logger));
			// UploadFileStep gets the whole request rather than just TransferJobId, plus the path
			// converter and the client, progress, result and job-update factories and adapters.
			this.AddStep(() => new UploadFileStep(request, pathToNodeConverter, tapiProgressObservableFactory, tapiClientFactory, tapiTransferResultAdapter, jobUpdateForTransferAdapterFactory, logger));
			this.AddStep(() => new ReportTapiTransferCompletionStep(request.TransferJobId, transferServiceConnector, logger));
			this.AddStep(() => new SynchronizationStep(request.TransferJobId, logger));
			this.AddStep(() => new SummarizeTransferStep(request.TransferJobId, transferJobSummarizer, logger));
			// Clean-up is registered last and takes the journal storage cleaner together with the
			// job id.
			this.AddStep(() => new CleanUpStep(request.TransferJobId, journalCleaner, logger));
		}
	}
}
