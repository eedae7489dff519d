/*
 * Base for steps that publish progress through two Rx subjects: one for job statistics and one for
 * job items. Observers reach them through the two Subscribe overloads. Unlike ShortRunningStep,
 * its PreExecuteAsync announces nothing and completes at once, so reporting is left to derived
 * steps.
 */
namespace CallaRo.Azure.Pipelines.Steps
{
    using System;
    using System.Reactive.Subjects;
    using System.Threading;
    using System.Threading.Tasks;
    using CallaRo.Core.Transfer.ProgressReporting;
    using CallaRo.Interfaces.ProgressReporting;
    using Serilog;

    internal abstract class LongRunningStep : StepBase, IObservable<JobStatisticsDto>, IObservable<JobItemDto>
    {
        protected LongRunningStep(Guid transferJobId, ILogger logger)
            : base(transferJobId, logger)
        {
            this.StatisticsSubject = new Subject<JobStatisticsDto>();
            this.ItemsSubject = new Subject<JobItemDto>();
        }

        protected SubjectBase<JobStatisticsDto> StatisticsSubject { get; }

        /// <summary>
        /// The init accessor lets a derived constructor replace the subject created here. Subscribe
        /// and Dispose then act on the replacement.
        /// </summary>
        protected SubjectBase<JobItemDto> ItemsSubject { get; init; }

        public virtual IDisposable Subscribe(IObserver<JobStatisticsDto> observer) => this.StatisticsSubject.Subscribe(observer);

        public virtual IDisposable Subscribe(IObserver<JobItemDto> observer) => this.ItemsSubject.Subscribe(observer);

        protected override Task PreExecuteAsync(PipelinePayload payload, CancellationToken cancellationToken)
        {
            return Task.CompletedTask;
        }

        protected override void Dispose(bool disposing)
        {
            // The subjects and the base class are disposed only on the disposing path.
            if (disposing)
            {
                this.StatisticsSubject.Dispose();
                this.ItemsSubject.Dispose();

                base.Dispose(disposing);
            }
        }
    }
}
