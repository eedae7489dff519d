/*
 * A visible step of type Synchronization that does no transfer work. It logs that synchronization
 * isn't required, reports itself Completed at 100 so observers still see the stage finish, and
 * then passes the payload on unchanged.
 */
using CallaRo.Interfaces.ProgressReporting;
using Serilog;
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;

namespace CallaRo.Azure.Pipelines.Steps
{
	internal class SynchronizationStep : ShortRunningStep
	{
		public SynchronizationStep(Guid transferJobId, ILogger logger) : base(transferJobId, logger)
		{
		}

		public override string Name => "Synchronization";

		protected override bool IsVisible => true;

		protected override StepType StepType => StepType.Synchronization;

		protected override Task<PipelinePayload> ExecuteImplAsync(PipelinePayload payload, CancellationToken cancellationToken)
		{
			Logger.Information("Synchronization step is not required.");
			Progress.OnNext(CreateProgress(100, TransferStepState.Completed));
			return Task.FromResult(payload);
		}
	}
}
