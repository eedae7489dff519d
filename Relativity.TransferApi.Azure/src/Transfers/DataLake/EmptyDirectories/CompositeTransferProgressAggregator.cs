using System;
using System.Reactive.Linq;
using Relativity.TransferApi.Azure.Interfaces.Transfers.DataLake;
using Relativity.TransferApi.Core.Interfaces.Dto;
using Relativity.TransferApi.Core.Interfaces.Transfers.ProgressReporting;
using Relativity.TransferApi.Core.Utility;

namespace Relativity.TransferApi.Azure.Transfers.DataLake.EmptyDirectories
{
	/// <summary>
	/// Combines the files step and the empty-folder step into one progress stream; holds the last
	/// statistics seen from each and sums them on every update.
	/// </summary>
	internal class CompositeTransferProgressAggregator : ICompositeTransferProgressAggregator
	{
		private readonly object _locker = new object();
		private TransferProgress _currentDirectoriesStatistics;
		private TransferProgress _currentFilesStatistics;

		/// <summary>
		/// Both snapshots start at zero so a sum can be produced before either step has reported.
		/// </summary>
		public CompositeTransferProgressAggregator(Guid correlationId)
		{
			// These items are always zero-ed because the response for these events are
			// blank since the directory files and file transfers are two distinct transfers
			_currentFilesStatistics = new TransferProgress(correlationId,
				TapiTimeProvider.Instance.UtcNow,
				bytesTransferred: 0,
				itemsTransferred: 0,
				itemsFailed: 0,
				itemsSkipped: 0);

			// Uses the same correlation id as the files snapshot; the combined event always takes
			// its id from the files snapshot.
			_currentDirectoriesStatistics = new TransferProgress(correlationId,
				TapiTimeProvider.Instance.UtcNow,
				bytesTransferred: 0,
				itemsTransferred: 0,
				itemsFailed: 0,
				itemsSkipped: 0);
		}

		/// <summary>
		///     Composes the observables and aggregates the progress from both observable sets into a single output set. Only
		///     statistics progress events are aggregated; all other progress events are passed through unchanged.
		/// </summary>
		/// <param name="filesObservable">The files observable</param>
		/// <param name="directoriesObservable">The empty directories observable</param>
		public IObservable<TransferProgress> MergeProgress(IObservable<TransferProgress> filesObservable, IObservable<TransferProgress> directoriesObservable)
		{
			// Each statistics event first replaces the saved snapshot for its step, then emits a
			// new total stamped with that event's time.
			IObservable<TransferProgress> statisticsFromFiles = filesObservable.Where(IsStatistics)
				.Do(SaveFilesStatistics)
				.Select(tp => AddStatistics(tp.Timestamp));

			IObservable<TransferProgress> statisticsFromDirectories = directoriesObservable.Where(IsStatistics)
				.Do(SaveDirectoriesStatistics)
				.Select(tp => AddStatistics(tp.Timestamp));

			// Non-statistics events are passed on unchanged and never alter the totals.
			IObservable<TransferProgress> filesNonStatistics = filesObservable.Where(IsNotStatistics);
			IObservable<TransferProgress> directoriesNonStatistics = directoriesObservable.Where(IsNotStatistics);

			// Each source is subscribed twice, once for statistics and once for the rest, so a
			// cold source would run its side effects twice.
			return filesNonStatistics.Merge(directoriesNonStatistics)
				.Merge(statisticsFromFiles)
				.Merge(statisticsFromDirectories);
		}

		private static bool IsStatistics(TransferProgress tp) =>
			tp.Type == TransferProgressType.Statistics;

		private static bool IsNotStatistics(TransferProgress tp) => !IsStatistics(tp);

		private void SaveFilesStatistics(TransferProgress tp)
		{
			// Both streams may fire on different threads; the lock keeps a sum from reading one
			// snapshot mid-update.
			lock (_locker)
			{
				_currentFilesStatistics = tp;
			}
		}

		private void SaveDirectoriesStatistics(TransferProgress tp)
		{
			lock (_locker)
			{
				_currentDirectoriesStatistics = tp;
			}
		}

		private TransferProgress AddStatistics(DateTime timestamp)
		{
			lock (_locker)
			{
				// Bytes come only from the files step, since folders carry none; item counts add
				// both. Example: 10 files and 3 folders transferred give 13 items.
				return new TransferProgress(_currentFilesStatistics.CorrelationId,
					timestamp,
					_currentFilesStatistics.BytesTransferred,
					_currentFilesStatistics.ItemsTransferred + _currentDirectoriesStatistics.ItemsTransferred,
					_currentFilesStatistics.ItemsFailed + _currentDirectoriesStatistics.ItemsFailed,
					_currentFilesStatistics.ItemsSkipped + _currentDirectoriesStatistics.ItemsSkipped);
			}
		}
	}
}
