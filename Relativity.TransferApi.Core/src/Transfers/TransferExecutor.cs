/*
 * Times and runs one transfer. It records a start time, creates a progress aggregator from that
 * time, then hands the transfer to the orchestrator and returns its TransferResult. The aggregator
 * is disposed in a finally block, so it lasts only for the run, even if the orchestrator throws or
 * the token cancels. Disposing the executor also disposes the orchestrator it was given.
 */
namespace Relativity.TransferApi.Core.Transfers
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using Relativity.TransferApi.Core.Interfaces.Transfers;
    using Relativity.TransferApi.Core.Interfaces.Transfers.ProgressReporting;
    using Relativity.TransferApi.Core.Interfaces.Utility;
    using Relativity.TransferApi.Interfaces.Dto;

    internal class TransferExecutor : ITransferExecutor
    {
        private readonly ITransferOrchestrator _transferOrchestrator;

        private readonly IProgressAggregatorFactory _progressAggregatorFactory;

        private readonly ITimestampsRepository _timestampsRepository;

        public TransferExecutor(
            ITransferOrchestrator transferOrchestrator,
            IProgressAggregatorFactory progressAggregatorFactory,
            ITimestampsRepository timestampsRepository)
        {
            this._transferOrchestrator = transferOrchestrator;
            this._progressAggregatorFactory = progressAggregatorFactory;
            this._timestampsRepository = timestampsRepository;
        }

        public async Task<TransferResult> ExecuteAsync(ITransfer transfer, CancellationToken cancellationToken)
        {
            // The start time must be registered before StartTime is read to create the aggregator.
            this._timestampsRepository.RegisterStartTime();
            IProgressAggregator progressAggregator =
                this._progressAggregatorFactory.Create(this._timestampsRepository.StartTime);

            try
            {
                return await this._transferOrchestrator.ExecuteTransferAsync(transfer, cancellationToken)
                           .ConfigureAwait(false);
            }
            finally
            {
                // The null-conditional covers a factory that returns null.
                progressAggregator?.Dispose();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Managed members such as the orchestrator are disposed only when disposing is true, and
        /// subclasses can override this to release more.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this._transferOrchestrator?.Dispose();
            }
        }
    }
}
