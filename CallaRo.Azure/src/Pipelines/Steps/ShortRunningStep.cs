namespace CallaRo.Azure.Pipelines.Steps
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using CallaRo.Interfaces.ProgressReporting;
    using Serilog;

    internal abstract class ShortRunningStep : StepBase
    {
        protected ShortRunningStep(Guid transferJobId, ILogger logger) 
            : base(transferJobId, logger)
        {
        }

        protected override Task PreExecuteAsync(PipelinePayload payload, CancellationToken cancellationToken)
        {
            // Announces the step at 0 progress as InProgress before it runs, since short steps
            // report no progress of their own.
            this.Progress.OnNext(this.CreateProgress(0, TransferStepState.InProgress));
            return Task.CompletedTask;
        }
    }
}
