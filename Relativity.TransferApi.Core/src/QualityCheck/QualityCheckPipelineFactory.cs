/*
 * Builds the quality-check pipeline for a transfer from two sub-pipelines joined into a composite.
 * The source side enumerates the transfer's source, turns nodes into records, processes them and
 * consumes them. The destination side turns the transfer's progress events into records and
 * consumes them. Results come from a provider that returns an empty result.
 */
using System.Threading;
using Relativity.TransferApi.Core.AsyncPipeline;
using Relativity.TransferApi.Core.Interfaces.QualityCheck;
using Relativity.TransferApi.Core.Interfaces.Transfers;
using Relativity.TransferApi.Core.Interfaces.AsyncPipeline;
using Relativity.TransferApi.Core.Interfaces.Dto;
using Serilog;

namespace Relativity.TransferApi.Core.QualityCheck
{
	class QualityCheckPipelineFactory : IQualityCheckPipelineFactory
	{
		/// <summary>
		/// Buffer capacity passed to every producing, transforming and processing stage on both
		/// sides.
		/// </summary>
		const int _DEFAULT_BUFFER_CAPACITY = 1;

		private readonly ILogger _logger;

		public QualityCheckPipelineFactory(ILogger logger)
		{
			_logger = logger;
		}

		public IQualityCheckPipeline Create(ITransfer transfer, CancellationToken qcProcessCancellationToken)
		{
			IAsyncPipeline sourceSidePipeline = GetSourceSidePipeline(transfer, qcProcessCancellationToken);
			// The destination side is built without cancellation, so the qc token stops only the
			// source side; the destination side ends when the transfer's progress stream completes
			// or fails.
			IAsyncPipeline destinationSidePipeline = GetDestinationSidePipeline(transfer);
			IAsyncPipeline pipeline = new CompositePipeline(new[] { sourceSidePipeline, destinationSidePipeline });
			IQualityCheckResultVerification qualityCheckResultProvider = new FakeResultProvider();

			return new QualityCheckPipeline(pipeline, qualityCheckResultProvider);
		}

		private IAsyncPipeline GetDestinationSidePipeline(ITransfer transfer)
		{
			return AsyncPipelineProvider.Pipeline
				.Produce(new ObservableToAsyncEnumerable(transfer), _DEFAULT_BUFFER_CAPACITY)
				.Transform(new CreateQcRecordFromDestination(), _DEFAULT_BUFFER_CAPACITY)
				.Consume(new SaveToDb())
				.WithoutCancellation()
				.Build();
		}

		private IAsyncPipeline GetSourceSidePipeline(ITransfer transfer, CancellationToken token)
		{
			return AsyncPipelineProvider.Pipeline
				.Produce(new EnumerateSource(transfer.Source, transfer.Configuration, _logger), _DEFAULT_BUFFER_CAPACITY)
				.Transform(new CreateQcRecordFromSource(), _DEFAULT_BUFFER_CAPACITY)
				.Process(new CalculateChecksum(), _DEFAULT_BUFFER_CAPACITY)
				.Consume(new SaveToDb())
				.WithCancellation(token)
				.Build();
		}
	}
}
