/*
 * Relays a transfer job's three observable streams to a progress handler. Each visible step update
 * triggers a report of every visible step read from the steps repository. Each job item is routed
 * by its status to the succeeded, failed or skipped reporter. Each statistics update goes through
 * the statistics aggregator before it is reported. Subscriptions are made in the constructor and
 * released together in Dispose, and stream errors and completions are only logged.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using CallaRo.Core.Backend.DTO;
using CallaRo.Core.Transfer.Job;
using CallaRo.Core.Interfaces.ProgressReporting;
using CallaRo.Core.Interfaces.Transfer.ProgressReporting;
using CallaRo.Core.Logging;
using CallaRo.Interfaces.ProgressReporting;
using Serilog;

namespace CallaRo.Core.Transfer.ProgressReporting
{
	internal sealed class ProgressAggregator : IProgressAggregator
	{
		private readonly ILogger _logger;
		private readonly IProgressStepsRepository _progressStepsRepository;
		private readonly IDisposable _transferJobProgressSubscription;
		private readonly IDisposable _transferJobItemsSubscription;
		private readonly IDisposable _transferJobStatisticsSubscription;
		private readonly IStatisticsAggregator _statisticsAggregator;
		private readonly ITransferProgressHandler _transferProgressHandler;

		/// <summary>
		/// The job is passed as all three observables, so it must itself supply step progress, job
		/// items and job statistics.
		/// </summary>
		public ProgressAggregator(ITransferProgressHandler transferProgressHandler, ITransferJob transferJob, IProgressStepsRepository progressStepsRepository, IStatisticsAggregator statisticsAggregator, ILogger logger)
			: this(transferProgressHandler, transferJob, transferJob, transferJob, progressStepsRepository, statisticsAggregator, logger)
		{
		}

		internal ProgressAggregator(ITransferProgressHandler transferProgressHandler, IObservable<StepProgress> stepProgressObservable, IObservable<JobItemDto> jobItemObservable, IObservable<JobStatisticsDto> jobStatisticsObservable, IProgressStepsRepository progressStepsRepository, IStatisticsAggregator statisticsAggregator, ILogger logger)
		{
			_transferProgressHandler = transferProgressHandler;
			_statisticsAggregator = statisticsAggregator;
			_progressStepsRepository = progressStepsRepository;
			_logger = logger;
			// Steps that are not visible are dropped before they reach OnNextStepProgress, so
			// hidden steps never trigger a report.
			_transferJobProgressSubscription = stepProgressObservable.Where(sp => sp.IsVisible)
				.Subscribe(OnNextStepProgress, OnError, OnCompleted);
			_transferJobItemsSubscription = jobItemObservable.Subscribe(OnNextJobItem, OnErrorJobItem, OnCompletedJobItem);
			_transferJobStatisticsSubscription = jobStatisticsObservable.Subscribe(OnNextJobStatistics, OnErrorJobStatistics, OnCompletedJobStatistics);
		}

		private void OnCompletedJobItem()
		{
			_logger.Information("OnComplete has been invoked on JobItems subscription.");
		}

		private void OnCompletedJobStatistics()
		{
			_logger.Information("OnComplete has been invoked on JobStatistics subscription.");
		}

		private void OnNextJobStatistics(JobStatisticsDto statisticsDto)
		{
			var transferJobStatistics = _statisticsAggregator.Aggregate(statisticsDto);
			_transferProgressHandler.Statistics.Report(transferJobStatistics);
		}

		private void OnErrorJobItem(Exception exception)
		{
			_logger.Error(exception, "Unknown exception occurred in JobItems reporting.");
		}

		private void OnErrorJobStatistics(Exception ex)
		{
			_logger.Error(ex, "Unknown exception occurred in JobStatistics reporting.");
		}

		private void OnNextJobItem(JobItemDto jobItem)
		{
			// Catching here keeps a bad item, or a reporter that throws, from ending the item
			// subscription; an unknown status throws into this catch and is logged with the item's
			// size and status instead of being reported.
			try
			{
				switch (jobItem.Status)
				{
					case JobItemsStatus.Succeeded:
						_transferProgressHandler.SucceededItem.Report(jobItem.ItemState);
						break;
					case JobItemsStatus.Failed:
						_transferProgressHandler.FailedItem.Report(jobItem.ItemState);
						break;
					case JobItemsStatus.Skipped:
						_transferProgressHandler.SkippedItem.Report(jobItem.ItemState);
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}
			catch (Exception ex)
			{
				_logger.ForContext(LoggerProperty.Size, jobItem.ItemSize)
					.ForContext(LoggerProperty.Status, jobItem.Status)
					.Error(ex, "Exception occurred in JobItems reporting.");
			}
		}

		private void OnCompleted()
		{
			_logger.Information("OnComplete has been invoked.");
		}

		private void OnError(Exception exception)
		{
			_logger.Error(exception, "Unknown exception occurred in progress reporting.");
		}

		/// <summary>
		/// Handler.
		/// </summary>
		/// <param name="stepProgress">Step progress object.</param>
		private void OnNextStepProgress(StepProgress stepProgress)
		{
			// The incoming step is not used: each visible update sends a fresh snapshot of all
			// visible steps held in the repository, so the handler receives the whole list rather
			// than the single change.
			_transferProgressHandler.ProgressSteps.Report(_progressStepsRepository.GetAll());
		}

		/// <summary>
		/// Disposing the three subscriptions stops further step, item and statistics reports
		/// reaching the handler.
		/// </summary>
		public void Dispose()
		{
			_transferJobProgressSubscription.Dispose();
			_transferJobStatisticsSubscription.Dispose();
			_transferJobItemsSubscription.Dispose();
		}
	}
}
