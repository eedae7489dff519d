using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using CallaRo.Core.Backend.DTO;
using CallaRo.Core.Interfaces.Transfer.ProgressReporting;
using CallaRo.Core.ProgressReporting;
using CallaRo.Core.Transfer.ProgressReporting;
using CallaRo.Interfaces.ProgressReporting;
using Serilog;
using Xunit;

namespace CallaRo.Core.Tests
{
	public class ProgressAggregatorTests
	{
		/// <summary>
		/// The DTO's statistics are passed through unchanged, so Assert.Same can prove the snapshot
		/// itself reaches the callback.
		/// </summary>
		private sealed class PassThroughStatistics : IStatisticsAggregator
		{
			public TransferJobStatistics Aggregate(JobStatisticsDto latestJobStatisticsDto) => latestJobStatisticsDto.Statistics;
		}

		[Fact]
		public void ForwardsItemsStatisticsAndVisibleStepsToTheCallersCallbacks()
		{
			var jobId = Guid.NewGuid();
			var succeeded = new List<string>();
			var failed = new List<TransferItemState>();
			var skipped = new List<string>();
			var statistics = new List<TransferJobStatistics>();
			var steps = new List<IReadOnlyCollection<StepProgress>>();
			ITransferProgressHandler handler = TransferProgressHandlerBuilder.Instance
				.OnSucceededItem(s => succeeded.Add(s.Source))
				.OnFailedItem(failed.Add)
				.OnSkippedItem(s => skipped.Add(s.Source))
				.OnStatistics(statistics.Add)
				.OnProgressSteps(steps.Add)
				.Create();

			var stepSubject = new Subject<StepProgress>();
			var itemSubject = new Subject<JobItemDto>();
			var statisticsSubject = new Subject<JobStatisticsDto>();
			var repository = new ProgressStepsRepository();
			// The asserts directly after the pushes rely on each OnNext being handled before it
			// returns.
			var aggregator = new ProgressAggregator(handler, stepSubject, itemSubject, statisticsSubject, repository, new PassThroughStatistics(), new LoggerConfiguration().CreateLogger());

			TransferItemState Item(string source, Exception ex = null) => new TransferItemState(jobId, DateTime.UtcNow, source, "dest/" + source, TimeSpan.Zero, ex);
			itemSubject.OnNext(new JobItemDto { ItemState = Item("a.txt"), Status = JobItemsStatus.Succeeded });
			itemSubject.OnNext(new JobItemDto { ItemState = Item("b.txt", new System.IO.IOException("locked")), Status = JobItemsStatus.Failed });
			itemSubject.OnNext(new JobItemDto { ItemState = Item("c.txt"), Status = JobItemsStatus.Skipped });
			// An unknown status is logged, not reported, and does not stop later items.
			itemSubject.OnNext(new JobItemDto { ItemState = Item("x.txt"), Status = (JobItemsStatus)99 });
			itemSubject.OnNext(new JobItemDto { ItemState = Item("d.txt"), Status = JobItemsStatus.Succeeded });

			var snapshot = new TransferJobStatistics(jobId, DateTime.UtcNow, TimeSpan.FromSeconds(1), 10, 2, 1, 1, 0.1, 0.1, 30, 4);
			statisticsSubject.OnNext(new JobStatisticsDto { Statistics = snapshot });

			var visible = new StepProgress(jobId, "Transfer", 50, TransferStepState.InProgress, StepType.Transfer, isVisible: true);
			var hidden = new StepProgress(jobId, "Register", 100, TransferStepState.Completed, StepType.Internal);
			repository.Upsert(visible);
			repository.Upsert(hidden);
			// The hidden step is pushed first and must not produce a report of its own.
			stepSubject.OnNext(hidden);
			stepSubject.OnNext(visible);

			Assert.Equal(new[] { "a.txt", "d.txt" }, succeeded);
			Assert.Equal("b.txt", Assert.Single(failed).Source);
			Assert.Equal("locked", failed[0].Exception.Message);
			Assert.Equal(new[] { "c.txt" }, skipped);
			Assert.Same(snapshot, Assert.Single(statistics));
			// Statistics reported mid-job carry the in-progress job state.
			Assert.IsType<CallaRo.Interfaces.ProgressReporting.JobStates.TransferJobInProgress>(statistics[0].JobState);
			// Only the visible step triggers a report, and the report holds only visible steps.
			Assert.Equal("Transfer", Assert.Single(Assert.Single(steps)).Name);

			// Once disposed, the aggregator passes nothing on: the late item reaches no callback,
			// so the count stays at 2.
			aggregator.Dispose();
			itemSubject.OnNext(new JobItemDto { ItemState = Item("late.txt"), Status = JobItemsStatus.Succeeded });
			Assert.Equal(2, succeeded.Count);
		}
	}
}
