/*
 * Runs a transfer delegate so that cancellation ends in a result rather than an exception. While
 * the delegate runs, stats-only progress updates are kept as the latest snapshot. If an
 * OperationCanceledException surfaces, either directly or inside an exception that
 * ContainsException matches, that snapshot goes to the subclass's CreateRawTransferResult. The
 * result is then marked cancelled when the caller's token was cancelled, or internally cancelled
 * and logged as an error otherwise. The progress subscription and the linked token source exist
 * only for the span of one HandleAsync call.
 */
using Relativity.TransferApi.Azure.Interfaces.Transfers;
using Relativity.TransferApi.Core.Extensions;
using Relativity.TransferApi.Core.Interfaces.Dto;
using Relativity.TransferApi.Core.Transfers;
using Serilog;
using System;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Relativity.TransferApi.Azure.Transfers
{
	internal abstract class TransferCancelledHandler : ITransferCancelledHandler
	{
		private readonly ILogger _logger;
		private readonly Guid _correlationId;
		/// <summary>
		/// Written by the progress subscription and read only in the cancellation path. It starts
		/// as an empty snapshot, so a cancel that comes before any stats update still yields a
		/// result.
		/// </summary>
		private TransferProgress _lastProgress;
		private readonly IObservable<TransferProgress> _progressObservable;

		protected TransferCancelledHandler(ILogger logger, IObservable<TransferProgress> progressObservable, Guid correlationId)
		{
			_logger = logger;
			_progressObservable = progressObservable;
			_correlationId = correlationId;
			_lastProgress = TransferProgress.CreateEmpty(_correlationId);
		}

		public async Task<RawTransferResult> HandleAsync(Func<CancellationToken, Task<RawTransferResult>> transfer, CancellationToken externalCancellationToken)
		{
			// Only StatsOnly updates are kept, so the snapshot holds the most recent statistics
			// rather than other progress kinds. Disposing the subscription when the call ends
			// stops further writes to _lastProgress.
			using (_progressObservable
				.Where(tp => tp.Type == TransferProgressType.StatsOnly)
				.Subscribe(SaveLastProgress, e =>
				{
					// Do not do any logging within onError lamda.
				}, () =>
				{
					// Do not do any logging within onCompleted lamda.
				}))
			{
				using (var linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(externalCancellationToken))
				{
					CancellationToken token = linkedTokenSource.Token;
					try
					{
						// An already-cancelled caller token skips the delegate and goes straight
						// to the catch, giving a cancelled result built from the empty snapshot.
						token.ThrowIfCancellationRequested();
						RawTransferResult result = await transfer(token).ConfigureAwait(false);
						return result;
					}
					catch (Exception ex) when (ex is OperationCanceledException || ex.ContainsException<OperationCanceledException>())
					{
						// Nothing here cancels the linked source by itself, so the caller's token
						// is the only outside signal. A cancellation raised while that token is
						// untouched came from inside the transfer and is reported as a failure.
						if (externalCancellationToken.IsCancellationRequested)
						{
							_logger.Warning(ex, "Transfer was interrupted outside of DMLib either by TransferApi or the external client and will be marked as canceled.");
							var canceledResult = CreateExternallyCancelled();
							return canceledResult;
						}

						var failedResult = CreateInternallyCancelled();
						_logger
							.ForContext("TransferStatusCode", failedResult.State.StatusCode)
							.Error(ex, "Transfer was interrupted internally by DMLib or Azure Storage SDK, and will be marked as failed.");

						return failedResult;
					}
				}
			}
		}

		private RawTransferResult CreateExternallyCancelled()
		{
			RawTransferResult result = GetLatestResult();
			var canceledResult = result.AsCancelled();
			return canceledResult;
		}

		private RawTransferResult CreateInternallyCancelled()
		{
			RawTransferResult result = GetLatestResult();
			var failedResult = result.AsInternallyCancelled();
			return failedResult;
		}

		private RawTransferResult GetLatestResult()
		{
			TransferProgress progress = GetLatestTransferProgress();

			RawTransferResult result = CreateRawTransferResult(progress);
			return result;
		}

		/// <summary>
		/// Subclasses turn the last stats snapshot into a RawTransferResult. The Create methods
		/// then restate it as cancelled or as internally cancelled.
		/// </summary>
		protected abstract RawTransferResult CreateRawTransferResult(TransferProgress progress);

		private void SaveLastProgress(TransferProgress tp)
		{
			_lastProgress = tp;
		}

		private TransferProgress GetLatestTransferProgress()
		{
			// Guards against a null pushed by the observable by falling back to a fresh empty
			// snapshot for the same correlation ID.
			TransferProgress lastProgress = _lastProgress ?? TransferProgress.CreateEmpty(_correlationId);
			return lastProgress;
		}
	}
}
