/*
 * Builds the partial result reported on cancellation for a TransferCancelledHandler-based
 * transfer. It uses the given progress's transferred bytes and its transferred, skipped and failed
 * item counts, passed in that order to the four-argument RawTransferResult constructor.
 */
using Relativity.TransferApi.Core.Interfaces.Dto;
using Relativity.TransferApi.Core.Transfers;
using Serilog;
using System;

namespace Relativity.TransferApi.Azure.Transfers
{
    internal class FileTransferCancellationHandler : TransferCancelledHandler
    {
        public FileTransferCancellationHandler(ILogger logger,
            IObservable<TransferProgress> progressObservable,
            Guid correlationId) : base(logger, progressObservable, correlationId)
        {
        }

        protected override RawTransferResult CreateRawTransferResult(TransferProgress progress)
        {
            return new RawTransferResult(
                progress.BytesTransferred,
                progress.ItemsTransferred,
                progress.ItemsSkipped,
                progress.ItemsFailed
            );
        }
    }
}
