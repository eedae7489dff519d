/*
 * Forms a base for transfers that run a main transfer and then an empty-directory transfer in
 * sequence, presenting them as one ITransfer. The correlation id, source, destination and
 * configuration all come from the main transfer, while subclasses supply the direction and object
 * type. Progress from both transfers is merged by an aggregator. The two raw results are wrapped
 * in a RawCompositeTransferResult after checks that only log warnings when a counter has an
 * unexpected value.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Azure.Interfaces.Transfers.DataLake;
using Relativity.TransferApi.Core.Interfaces.Dto;
using Relativity.TransferApi.Core.Interfaces.Transfers;
using Relativity.TransferApi.Core.Transfers;
using Relativity.TransferApi.Interfaces;
using Serilog;

namespace Relativity.TransferApi.Azure.Transfers.DataLake.EmptyDirectories
{
	internal abstract class
		CompositeWithEmptyDirectoriesTransfer : ITransfer
	{
		private readonly ITransfer _emptyDirectoriesTransfer;
		private readonly ILogger _logger;
		private readonly ICompositeTransferProgressAggregator _progressAggregator;
		private readonly ITransfer _transfer;

		protected CompositeWithEmptyDirectoriesTransfer(ITransfer transfer, ITransfer emptyDirectoriesTransfer, ICompositeTransferProgressAggregatorFactory progressAggregatorFactory, ILogger logger)
		{
			_transfer = transfer;
			_emptyDirectoriesTransfer = emptyDirectoriesTransfer;
			_logger = logger;
			// CorrelationId reads _transfer, so _transfer must be assigned before this line or the
			// constructor would fail with a null reference.
			_progressAggregator = progressAggregatorFactory.Create(CorrelationId);
		}

		#region ITransfer

		public Guid CorrelationId => _transfer.CorrelationId;
		public abstract TransferDirection Direction { get; }
		public abstract TransferObjectType ObjectType { get; }
		public IEnumerable<INode> Source => _transfer.Source;
		public INode Destination => _transfer.Destination;
		public TransferOptions Configuration => _transfer.Configuration;

		/// <summary>
		/// The same cancellation token is passed to both steps. If the files step throws, the
		/// empty-directory step never starts.
		/// </summary>
		public async Task<RawTransferResult> ExecuteAsync(CancellationToken cancellationToken)
		{
			RawTransferResult transferFilesResult = await TransferFilesAsync(cancellationToken).ConfigureAwait(false);

			// This step starts only after the files step has returned, and it runs even if that
			// result reports failed files.
			RawTransferResult transferEmptyDirectoriesResult = await TransferEmptyDirectoriesAsync(cancellationToken).ConfigureAwait(false);

			return GetFinalResult(transferEmptyDirectoriesResult, transferFilesResult);
		}

		/// <summary>
		/// Each subscription builds a new merged pipeline, which subscribes to both inner transfers
		/// again.
		/// </summary>
		public IDisposable Subscribe(IObserver<TransferProgress> observer) =>
			_progressAggregator.MergeProgress(_transfer, _emptyDirectoriesTransfer).Subscribe(observer);

		public void Dispose()
		{
			_transfer.Dispose();
			_emptyDirectoriesTransfer.Dispose();
		}

		private async Task<RawTransferResult> TransferEmptyDirectoriesAsync(CancellationToken cancellationToken)
			=> await _emptyDirectoriesTransfer.ExecuteAsync(cancellationToken).ConfigureAwait(false);

		private async Task<RawTransferResult> TransferFilesAsync(CancellationToken cancellationToken)
			=> await _transfer.ExecuteAsync(cancellationToken).ConfigureAwait(false);

		private RawTransferResult GetFinalResult(RawTransferResult transferEmptyDirectoriesResult, RawTransferResult transferFilesResult)
		{
			// These checks never change or reject the results. For example, a files result that
			// reports one empty directory logs a warning and still goes into the composite
			// unchanged.
			CheckFilesTransferResult(transferFilesResult);
			CheckEmptyDirectoriesTransferResult(transferEmptyDirectoriesResult);

			return new RawCompositeTransferResult(transferFilesResult, transferEmptyDirectoriesResult);
		}

		private void CheckFilesTransferResult(RawTransferResult transferFilesResult)
		{
			if (transferFilesResult.TotalEmptyDirectoriesTransferred != 0 ||
				transferFilesResult.TotalEmptyDirectoriesFailed != 0 ||
				transferFilesResult.TotalEmptyDirectoriesSkipped != 0)
			{
				_logger.Warning(
					"Files transfer resulted in not-expected status (total empty directories, total failed empty directories and/or total skipped empty directories is not 0). Ignoring.");
			}
		}

		private void CheckEmptyDirectoriesTransferResult(RawTransferResult transferEmptyDirectoriesResult)
		{
			if (transferEmptyDirectoriesResult.TotalBytesTransferred != 0 ||
				transferEmptyDirectoriesResult.TotalFilesTransferred != 0 ||
				transferEmptyDirectoriesResult.TotalFilesSkipped != 0 ||
				transferEmptyDirectoriesResult.TotalFilesFailed != 0)
			{
				_logger.Warning(
					"Empty directories transfer resulted in not-expected status (total bytes, total files, total files failed and/or total files skipped is not 0). Ignoring.");
			}
		}
		#endregion
	}
}
