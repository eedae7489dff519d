/*
 * Decorates another transfer orchestrator so that a quality check pipeline runs alongside each
 * transfer. ExecuteTransferAsync creates a pipeline for the transfer and waits for its
 * initialization. It then gives both the transfer and the check to the task executor's
 * WhenBothAsync and returns only the transfer result. Subscriptions and disposal are forwarded to
 * the wrapped orchestrator.
 */
using System;
using System.Reactive;
using System.Threading;
using System.Threading.Tasks;
using Relativity.TransferApi.Core.Interfaces.QualityCheck;
using Relativity.TransferApi.Core.Interfaces.Transfers;
using Relativity.TransferApi.Core.Utility;
using Relativity.TransferApi.Interfaces.Dto;
using Serilog;
using EnumerationResult = Relativity.TransferApi.Core.Enumeration.Dto.EnumerationResult;

namespace Relativity.TransferApi.Azure.Transfers
{
    internal class TransferOrchestratorWithQualityCheck : ITransferOrchestrator
    {
        private readonly ITransferOrchestrator _transferOrchestrator;
        private readonly IQualityCheckPipelineFactory _qualityCheckPipelineFactory;
        private readonly ITaskExecutor _taskExecutor;
        private readonly ILogger _logger;

        public TransferOrchestratorWithQualityCheck(ITransferOrchestrator transferOrchestrator,
            IQualityCheckPipelineFactory qualityCheckPipelineFactory,
            ITaskExecutor taskExecutor,
            ILogger logger)
        {
            _transferOrchestrator = transferOrchestrator;
            _qualityCheckPipelineFactory = qualityCheckPipelineFactory;
            _taskExecutor = taskExecutor;
            _logger = logger;
        }

        public async Task<TransferResult> ExecuteTransferAsync(ITransfer transfer,
            CancellationToken cancellationToken)
        {
            // The pipeline is created with the caller's token, while the two work items below
            // receive whatever token WhenBothAsync supplies to them.
            IQualityCheckPipeline qualityCheckPipeline = _qualityCheckPipelineFactory.Create(transfer, cancellationToken);

            // Initialization finishes before either the transfer or the check starts; if it
            // throws, neither is started and the exception reaches the caller.
            await qualityCheckPipeline.InitAsync().ConfigureAwait(false);

            (TransferResult transferResult, _) = await _taskExecutor.WhenBothAsync(
                    token => StartTransferAsync(transfer, token),
                    token => StartQualityCheckAsync(qualityCheckPipeline, token), cancellationToken)
                .ConfigureAwait(false);

            // The quality check result is discarded by the deconstruction above, so callers see
            // only what the wrapped orchestrator returned.
            return transferResult;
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

        /// <summary>
        /// Only the wrapped orchestrator is disposed here; each quality check pipeline is a local
        /// of one ExecuteTransferAsync call and is not held by this class.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _transferOrchestrator.Dispose();
            }
        }

        private async Task<TransferResult> StartTransferAsync(ITransfer transfer, CancellationToken token)
        {
            return await _transferOrchestrator.ExecuteTransferAsync(transfer, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Logging comes before delegation, so the start message is written before the pipeline
        /// begins executing.
        /// </summary>
        private async Task<Core.QualityCheck.QualityCheckResult> StartQualityCheckAsync(IQualityCheckPipeline qualityCheckPipeline, CancellationToken token)
        {
            _logger.Information("Starting quality check pipeline.");

            return await qualityCheckPipeline.ExecuteAsync(token).ConfigureAwait(false);
        }
    }
}
