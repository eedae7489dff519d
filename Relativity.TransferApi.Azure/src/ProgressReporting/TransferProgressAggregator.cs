/*
 * Turns raw per-item transfer progress into a stream of individual events plus running totals.
 * Input from OnNext is filtered to drop null events and token-related failures. Surviving events
 * that are not completions or batch restarts pass straight out, while every surviving event is
 * also buffered, folded into _currentStatistics and emitted as a snapshot when it is non-zero and
 * not equal to the previous one. The totals branch is connected in the constructor, so counting
 * starts before anyone subscribes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Relativity.TransferApi.Core.Extensions;
using Relativity.TransferApi.Azure.Interfaces.Authentication;
using Relativity.TransferApi.Azure.Interfaces.ProgressReporting;
using Relativity.TransferApi.Core.Interfaces.Dto;
using Relativity.TransferApi.Interfaces.Exceptions;
using Relativity.TransferApi.Interfaces.Exceptions.Authentication;

namespace Relativity.TransferApi.Azure.ProgressReporting
{
	internal class TransferProgressAggregator : ISubject<TransferProgress>
	{
		private readonly Guid _correlationId;
		private readonly IDisposable _inputConnection;
		private readonly Subject<TransferProgress> _inputSubject;
		private readonly IAuthenticationTokenGuardRepository _authenticationTokenGuardRepository;
		private readonly IObservable<TransferProgress> _outputObservable;
		/// <summary>
		/// Only read and replaced inside the buffered Select; each change builds a new
		/// TransferProgress instead of mutating this one.
		/// </summary>
		private TransferProgress _currentStatistics;

		public TransferProgressAggregator(
			Guid correlationId,
			IBufferMethod bufferMethodForStatistics,
			IAuthenticationTokenGuardRepository authenticationTokenGuardRepository)
		{
			_correlationId = correlationId;
			_authenticationTokenGuardRepository = authenticationTokenGuardRepository;
			_currentStatistics = new TransferProgress(correlationId, DateTime.Now, 0, 0, 0, 0);

			_inputSubject = new Subject<TransferProgress>();

			IObservable<TransferProgress> invalidRequestObservable = _inputSubject
				.Where(ShouldBeReported);

			// Progress other than completions and batch restarts is passed on as it comes.
			IObservable<TransferProgress> itemProgressObservable = invalidRequestObservable
				.Where(tp => tp.Type != TransferProgressType.Completed && tp.Type != TransferProgressType.BatchTransferRestarted);

			// Publish with the immediate Connect gives one shared subscription to the buffer, so
			// totals are counted once however many observers subscribe, and a late subscriber sees
			// only later snapshots.
			IConnectableObservable<TransferProgress> updatedStatisticsObservable = bufferMethodForStatistics
				.Buffer(invalidRequestObservable)
				.Select(item =>
				{
					UpdateCurrentStatistics(item);
					return _currentStatistics;
				})
				.Where(tp => !AreStatisticsEmpty(tp))
				.DistinctUntilChanged()
				.Publish();

			_inputConnection = updatedStatisticsObservable.Connect();

			_outputObservable = itemProgressObservable
				.Merge(updatedStatisticsObservable);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		// ISubject is an IObserver.
		public void OnNext(TransferProgress progress) => _inputSubject.OnNext(progress);

		public void OnError(Exception error) => _inputSubject.OnError(error);

		public void OnCompleted() => _inputSubject?.OnCompleted();

		public IDisposable Subscribe(IObserver<TransferProgress> observer) => _outputObservable.Subscribe(observer);

		/// <summary>
		/// Completing the input first lets Buffer flush its last partial window into a final
		/// snapshot before the subject and connection are disposed.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				OnCompleted();
				_inputSubject?.Dispose();
				_inputConnection?.Dispose();
			}
		}

		private void UpdateCurrentStatistics(IList<TransferProgress> buffer)
		{
			foreach (TransferProgress item in buffer)
			{
				if (item != null)
				{
					UpdateStatistics(item);
				}
			}
		}

		private void UpdateStatistics(TransferProgress transferProgress)
		{
			// A type not listed here throws inside the Select, which ends the totals branch with
			// that error.
			switch (transferProgress.Type)
			{
				case TransferProgressType.Completed:
					UpdateAllExceptFailedItems(transferProgress);
					break;

				case TransferProgressType.Failed:
					UpdateFailedItems(transferProgress.Timestamp, 1);
					break;

				case TransferProgressType.BatchTransferRestarted:
					// A restart zeroes ItemsFailed but keeps bytes, items and skips, so only
					// failures reported after the restart stay counted.
					RestartFailedItems(transferProgress.Timestamp);
					break;

				case TransferProgressType.Started:
				case TransferProgressType.StartFailed:
					// these events need not to be gathered to get statistics
					break;

				default:
					throw new ArgumentOutOfRangeException(nameof(transferProgress));
			}
		}

		/// <summary>
		/// A timeout is always reported. Other failures are dropped when the exception is an
		/// InvalidTokenException, or when it contains an OperationCanceledException while the
		/// current token guard's cancellation is requested, which IsNotInInternalRetry treats as an
		/// internal retry.
		/// </summary>
		private bool ShouldBeReported(TransferProgress transferProgress)
		{
			return transferProgress != null && (transferProgress.Exception.ContainsException<TransferTimeoutException>() ||
			                                    (!IsFailedDueToTokenCancellation(transferProgress) && !IsFailedDueToTokenExpiration(transferProgress)));
		}

		private static bool IsFailedDueToTokenExpiration(TransferProgress transferProgress)
		{
			return transferProgress.Type == TransferProgressType.Failed &&
			       transferProgress.Exception is InvalidTokenException;
		}

		private bool IsFailedDueToTokenCancellation(TransferProgress transferProgress)
		{
			if (IsNotInInternalRetry())
			{
				return false;
			}

			return transferProgress.Type == TransferProgressType.Failed &&
			       transferProgress.Exception.ContainsException<OperationCanceledException>();
		}

		private bool IsNotInInternalRetry()
		{
			return !_authenticationTokenGuardRepository.Current.CancellationToken.IsCancellationRequested;
		}

		private void UpdateFailedItems(DateTime timestamp, long newFailedItems)
		{
			TransferProgress oldStatistics = _currentStatistics;

			_currentStatistics = new TransferProgress(
				_correlationId,
				timestamp,
				oldStatistics.BytesTransferred,
				_currentStatistics.ItemsTransferred,
				oldStatistics.ItemsFailed + newFailedItems,
				_currentStatistics.ItemsSkipped);
		}

		private void RestartFailedItems(DateTime timestamp)
		{
			TransferProgress oldStatistics = _currentStatistics;

			_currentStatistics = new TransferProgress(
				_correlationId,
				timestamp,
				oldStatistics.BytesTransferred,
				_currentStatistics.ItemsTransferred,
				0,
				_currentStatistics.ItemsSkipped);
		}

		/// <summary>
		/// Completed events carry absolute totals, so they replace rather than add. For example, a
		/// current state of 100 bytes, 1 item and 2 failed, plus an event of 500 bytes, 3 items and
		/// 0 skipped, gives 500, 3, 2, 0, since failures are only counted locally.
		/// </summary>
		private void UpdateAllExceptFailedItems(TransferProgress statistics)
		{
			TransferProgress oldStatistics = _currentStatistics;

			_currentStatistics = new TransferProgress(
				_correlationId,
				statistics.Timestamp,
				statistics.BytesTransferred,
				statistics.ItemsTransferred,
				oldStatistics.ItemsFailed,
				statistics.ItemsSkipped);
		}

		/// <summary>
		/// All four counters at zero, as in the initial state or a restart with nothing else
		/// counted, suppress the snapshot; a null snapshot is not treated as empty.
		/// </summary>
		private static bool AreStatisticsEmpty(TransferProgress statistics)
		{
			return statistics != null &&
			       statistics.BytesTransferred == 0 &&
			       statistics.ItemsTransferred == 0 &&
			       statistics.ItemsFailed == 0 &&
			       statistics.ItemsSkipped == 0;
		}
	}
}
