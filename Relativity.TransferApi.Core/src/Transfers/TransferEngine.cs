/*
 * Runs one transfer while routing its progress events into a shared subject given at construction.
 * The subscription lasts exactly as long as ExecuteAsync, because the using block detaches the
 * aggregator whether the transfer returns, throws or is cancelled. The method is virtual so that
 * it can be overridden.
 */
namespace Relativity.TransferApi.Core.Transfers
{
    using System.Reactive.Subjects;
    using System.Threading;
    using System.Threading.Tasks;

    using Relativity.TransferApi.Core.Interfaces.Dto;
    using Relativity.TransferApi.Core.Interfaces.Transfers;

    internal class TransferEngine : ITransferEngine
    {
        private readonly ISubject<TransferProgress> _transferProgressAggregator;

        public TransferEngine(
            ISubject<TransferProgress> transferProgressAggregator)
        {
            this._transferProgressAggregator = transferProgressAggregator;
        }

        public virtual async Task<RawTransferResult> ExecuteTransferAsync(ITransfer transfer, CancellationToken cancellationToken)
        {
            using (transfer.Subscribe(this._transferProgressAggregator))
            {
                // The cancellation token is passed through unchanged, and the transfer's own
                // result is returned.
                return await transfer.ExecuteAsync(cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
