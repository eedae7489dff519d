/*
 * Connects a transfer's event streams to the client's reporters. One subscription reports each
 * TransferStatistics from the stream IStatisticsProcessing builds out of the progress, enumeration
 * and final-result observables. A second takes non-statistics progress events, counts succeeded,
 * failed and skipped items, and reports an element state for each. Both subscriptions are released
 * on Dispose, on a statistics error or completion, or when a statistics value shows a state other
 * than TransferInProgress. Item totals are logged when the item stream completes or errors.
 */
using System;
using System.Reactive.Linq;
using Relativity.TransferApi.Core.Enumeration.Dto;
using Relativity.TransferApi.Core.Interfaces.Dto;
using Relativity.TransferApi.Core.Interfaces.Transfers.ProgressReporting;
using Relativity.TransferApi.Interfaces;
using Relativity.TransferApi.Interfaces.Dto;
using Relativity.TransferApi.Interfaces.Exceptions;
using Relativity.TransferApi.Interfaces.TransferStates;

namespace Relativity.TransferApi.Core.Transfers.ProgressReporting
{
	internal class ProgressAggregator : IProgressAggregator, IDisposable
	{
		private readonly IProgressAggregatorLogger _logger;

		private readonly ITransferStatusHandler _transferStatusHandler;

		private readonly IProgressFactory _progressFactory;

		private readonly IDisposable _itemStatusSubscription;

		private readonly IDisposable _statisticsSubscription;

		private long _succeededItemsCount;

		private long _failedItemsCount;

		private long _skippedItemsCount;

		public ProgressAggregator(ITransferStatusHandler transferStatusHandler, IStatisticsProcessing statisticsProcessing, IProgressFactory progressFactory, IProgressAggregatorLogger logger, IObservable<TransferProgress> transferProgressObservable, IObservable<EnumerationStatistic> enumerationObservable, IObservable<TransferResult> finalResultObservable)
		{
			_logger = logger;
			_transferStatusHandler = transferStatusHandler;
			_progressFactory = progressFactory;
			_statisticsSubscription = statisticsProcessing.Create(transferProgressObservable, enumerationObservable, finalResultObservable).Subscribe(OnNextStatistics, OnStatisticsError, OnStatisticsCompleted);
			// Same progress observable, with nulls and Statistics events filtered out so only item
			// events reach the switch below.
			_itemStatusSubscription = transferProgressObservable
				.Where((TransferProgress tp) => tp != null && tp.Type != TransferProgressType.Statistics)
				.Subscribe(OnNextItemProcessed, OnItemError, OnItemCompleted);
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Only the subscriptions are released, and only when disposing is true.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				OnStatisticsCompleted();
			}
		}

		/// <summary>
		/// Subscriptions are released first; the error is then logged and raised as an
		/// UnknownTransferException that carries only the original message.
		/// </summary>
		private void OnStatisticsError(Exception error)
		{
			OnStatisticsCompleted();
			_logger.LogStatisticsError(error);
			throw new UnknownTransferException(error.Message);
		}

		private void OnStatisticsCompleted()
		{
			// Reached from several paths and possibly more than once; the null checks cover a call
			// before a subscription field is assigned.
			_itemStatusSubscription?.Dispose();
			_statisticsSubscription?.Dispose();
		}

		private void OnNextStatistics(TransferStatistics stats)
		{
			_transferStatusHandler.StatisticsReporter.Report(stats);
			// Any state other than TransferInProgress ends both subscriptions, so later item
			// events are no longer reported.
			if (!(stats.TransferState is TransferInProgress))
			{
				OnStatisticsCompleted();
			}
		}

		private void OnItemError(Exception obj)
		{
			_logger.LogTotalNumberOfItems(_succeededItemsCount, _failedItemsCount, _skippedItemsCount);
		}

		private void OnItemCompleted()
		{
			_logger.LogTotalNumberOfItems(_succeededItemsCount, _failedItemsCount, _skippedItemsCount);
		}

		private void OnNextItemProcessed(TransferProgress transferProgress)
		{
			try
			{
				switch (transferProgress.Type)
				{
				case TransferProgressType.ItemSucceeded:
					HandleItemTransferredSuccessfully(transferProgress);
					break;
				case TransferProgressType.ItemFailed:
					HandleItemFailed(transferProgress);
					break;
				case TransferProgressType.ItemSkipped:
					HandleItemSkipped(transferProgress);
					break;
				// Restart events are accepted without counting or reporting anything.
				case TransferProgressType.TransferRestarted:
					break;
				default:
					// Unknown types throw into the catch below, so one bad event is logged instead
					// of ending the subscription.
					throw new ArgumentOutOfRangeException("transferProgress");
				}
			}
			catch (Exception exception)
			{
				_logger.LogItemReportingError(exception, transferProgress);
			}
		}

		private void HandleItemTransferredSuccessfully(TransferProgress progress)
		{
			// Counts rise before the element state is built, so totals include items whose
			// reporting then fails.
			_succeededItemsCount++;
			TransferElementState obj = _progressFactory.CreateElementState(progress);
			_transferStatusHandler.TransferredElementReporter.Report(obj);
		}

		private void HandleItemFailed(TransferProgress progress)
		{
			_failedItemsCount++;
			TransferElementState transferElementState = _progressFactory.CreateElementState(progress);
			_logger.LogItemNotTransferred(transferElementState, "Item failed.");
			_transferStatusHandler.FailedElementReporter.Report(transferElementState);
		}

		private void HandleItemSkipped(TransferProgress progress)
		{
			_skippedItemsCount++;
			TransferElementState transferElementState = _progressFactory.CreateElementState(progress);
			_logger.LogItemNotTransferred(transferElementState, "Item skipped.");
			_transferStatusHandler.SkippedElementReporter.Report(transferElementState);
		}
	}
}
