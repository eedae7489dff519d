/*
 * Builds the partial result reported when a TransferCancelledHandler-based transfer is cancelled.
 * The result carries the transferred, failed and skipped item counts from the given progress, and
 * zero in the other four constructor arguments.
 */
using Serilog;
using Relativity.TransferApi.Core.Interfaces.Dto;
using Relativity.TransferApi.Core.Transfers;
using System;

namespace Relativity.TransferApi.Azure.Transfers
{
	internal class EmptyDirectoriesTransferCancellationHandler : TransferCancelledHandler
	{
		public EmptyDirectoriesTransferCancellationHandler(ILogger logger,
			IObservable<TransferProgress> progressObservable,
			Guid correlationId) : base(logger, progressObservable, correlationId)
		{
		}

		protected override RawTransferResult CreateRawTransferResult(TransferProgress progress)
		{
			return new RawTransferResult(0, 0, 0, 0, progress.ItemsTransferred, progress.ItemsFailed,
				progress.ItemsSkipped);
		}
	}
}
