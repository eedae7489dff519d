using System;
using System.Reactive.Subjects;
using CallaRo.Azure.Interfaces;
using CallaRo.Azure.Interfaces.Transfer.Tapi.ProgressAdapters;
using CallaRo.Core.Backend.DTO;
using CallaRo.Core.ProgressReporting;
using CallaRo.Core.Transfer.ProgressReporting;
using Relativity.TransferApi.Interfaces.Dto;

namespace CallaRo.Azure.Transfer.Tapi.ProgressAdapters
{
	/// <summary>
	/// Receives the engine's reports synchronously and publishes them as DTOs; item paths go
	/// through the job update adapter so observers see the caller's paths.
	/// </summary>
	internal sealed class TapiProgressObservable : ITapiProgressObservable
	{
		private readonly ITapiProgressToDtoAdapter _progressToDtoAdapter;
		private readonly IJobUpdateAdapter _jobUpdateAdapter;
		/// <summary>
		/// The subjects do not replay, so an observer subscribing late misses earlier reports.
		/// </summary>
		private readonly Subject<JobStatisticsDto> _statistics = new Subject<JobStatisticsDto>();
		private readonly Subject<JobItemDto> _items = new Subject<JobItemDto>();

		public TapiProgressObservable(ITapiProgressToDtoAdapter progressToDtoAdapter, IJobUpdateAdapter jobUpdateAdapter)
		{
			_progressToDtoAdapter = progressToDtoAdapter;
			_jobUpdateAdapter = jobUpdateAdapter;
			// Each report is adapted and published within the Report call itself, in the order the
			// engine reports.
			StatisticsReporter = new SynchronousProgress<TransferStatistics>(s => _statistics.OnNext(_progressToDtoAdapter.AdaptTapiStatistics(s)));
			// The three element reporters differ only in the status they stamp on the item.
			TransferredElementReporter = new SynchronousProgress<TransferElementState>(e => OnElement(e, JobItemsStatus.Succeeded));
			FailedElementReporter = new SynchronousProgress<TransferElementState>(e => OnElement(e, JobItemsStatus.Failed));
			SkippedElementReporter = new SynchronousProgress<TransferElementState>(e => OnElement(e, JobItemsStatus.Skipped));
		}

		public IProgress<TransferStatistics> StatisticsReporter { get; }

		public IProgress<TransferElementState> FailedElementReporter { get; }

		public IProgress<TransferElementState> SkippedElementReporter { get; }

		public IProgress<TransferElementState> TransferredElementReporter { get; }

		public IDisposable Subscribe(IObserver<JobStatisticsDto> observer) => _statistics.Subscribe(observer);

		public IDisposable Subscribe(IObserver<JobItemDto> observer) => _items.Subscribe(observer);

		/// <summary>
		/// Without a job update adapter, item paths are published as the engine reported them.
		/// </summary>
		private void OnElement(TransferElementState elementState, JobItemsStatus status)
		{
			JobItemDto item = _progressToDtoAdapter.AdaptTapiTransferElement(elementState, status);
			// Only these four fields are carried over; a field added to JobItemDto has to be
			// copied here as well.
			_items.OnNext(new JobItemDto
			{
				ItemState = _jobUpdateAdapter != null ? _jobUpdateAdapter.Adapt(item.ItemState) : item.ItemState,
				Status = item.Status,
				Sender = item.Sender,
				ItemSize = item.ItemSize,
			});
		}
	}
}
