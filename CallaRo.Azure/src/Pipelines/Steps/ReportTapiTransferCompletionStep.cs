/*
 * Reports the outcome stored on payload.TransferResult to the transfer service, then logs it.
 * ExecuteImplAsync copies the byte and file totals into a TransferResultDto. It converts the
 * result's job state object to an OperationStatus name through AdaptJobStateToServiceFormat. The
 * payload itself is returned unchanged.
 */
namespace CallaRo.Azure.Pipelines.Steps
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using CallaRo.Core.Backend.DTO;
    using CallaRo.Core.Backend.Responses;
    using CallaRo.Core.Interfaces.Backend.Connectors;
    using CallaRo.Interfaces.ProgressReporting;
    using CallaRo.Interfaces.ProgressReporting.JobStates;
    using Serilog;

    internal sealed class ReportTapiTransferCompletionStep : ShortRunningStep
    {
        private readonly ITransferServiceConnector _transferServiceConnector;

        public ReportTapiTransferCompletionStep(Guid transferJobId, ITransferServiceConnector transferServiceConnector, ILogger logger)
            : base(transferJobId, logger)
        {
            this._transferServiceConnector = transferServiceConnector;
        }

        public override string Name => "Report Transfer Completion";

        protected override async Task<PipelinePayload> ExecuteImplAsync(PipelinePayload payload, CancellationToken cancellationToken)
        {
            // A null TransferResult fails at the first property read below.
            TransferJobResult tapiTransferResult = payload.TransferResult;

            // Status travels as the enum member name. For example, a
            // TransferJobCompletedWithWarnings state becomes the string CompletedWithWarnings.
            var transferStepResult = new TransferResultDto
            {
                BytesTransferred = tapiTransferResult.TotalBytes,
                TotalFilesTransferred = tapiTransferResult.TotalFilesTransferred,
                Status = AdaptJobStateToServiceFormat(tapiTransferResult.State).ToString(),
            };
            
            await this._transferServiceConnector.ReportTransferCompletedAsync(
                    this.TransferJobId,
                    transferStepResult)
                .ConfigureAwait(false);

            // Logged only after the service call returns; if the report throws, the exception
            // propagates and nothing is logged. The false argument keeps each value scalar rather
            // than destructured.
            this.Logger
                .ForContext(nameof(transferStepResult.BytesTransferred), transferStepResult.BytesTransferred, false)
                .ForContext(nameof(transferStepResult.TotalFilesTransferred), transferStepResult.TotalFilesTransferred, false)
                .ForContext(nameof(transferStepResult.Status), transferStepResult.Status, false)
                .Information("Transfer completion reported.");

            return payload;
        }

        /// <summary>
        /// Matches by state type. Any other ITransferJobState type throws
        /// ArgumentOutOfRangeException naming that type. A null state also reaches the last arm,
        /// where state.GetType() throws NullReferenceException.
        /// </summary>
        private static OperationStatus AdaptJobStateToServiceFormat(ITransferJobState state)
        {
            return state switch
            {
                TransferJobCompleted _ => OperationStatus.Completed,
                TransferJobCompletedWithWarnings _ => OperationStatus.CompletedWithWarnings,
                TransferJobFailed _ => OperationStatus.Failed,
                TransferJobCancelled _ => OperationStatus.Cancelled,
                TransferJobInProgress _ => OperationStatus.InProgress,
                _ => throw new ArgumentOutOfRangeException($"{state.GetType().Name} cannot be translated into job's state on TS")
            };
        }
    }
}
