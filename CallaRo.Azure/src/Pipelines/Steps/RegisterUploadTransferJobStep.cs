/*
 * Registers an upload job with the transfer service for the request's destination directory. It
 * skips this when the directory validator reports that a job already exists for that path and
 * transfer job ID. The payload is returned unchanged.
 */
namespace CallaRo.Azure.Pipelines.Steps
{
    using System.Threading;
    using System.Threading.Tasks;
    using CallaRo.Azure.Interfaces.Pipelines.Common.Validators.Factories;
    using CallaRo.Core.Interfaces.Backend.Connectors;
    using CallaRo.Core.Transfer.Job;
    using Serilog;

    internal sealed class RegisterUploadTransferJobStep : ShortRunningStep
    {
        private readonly ITransferServiceConnector _transferServiceConnector;
        private readonly IExistingDirectoryTransferJobValidatorFactory _existingJobValidatorFactory;
        private readonly TransferRequest _request;

        public RegisterUploadTransferJobStep(TransferRequest request, ITransferServiceConnector transferServiceConnector, IExistingDirectoryTransferJobValidatorFactory existingJobValidatorFactory, ILogger logger) 
            : base(request.TransferJobId, logger)
        {
            this._request = request;
            this._transferServiceConnector = transferServiceConnector;
            this._existingJobValidatorFactory = existingJobValidatorFactory;
        }

        /// <summary>
        /// Same Name as RegisterCloudUploadJobStep. Unlike that step, the registration here sends
        /// only the destination path, with no source path.
        /// </summary>
        public override string Name => "Register Upload Job";

        protected override async Task<PipelinePayload> ExecuteImplAsync(PipelinePayload payload,
            CancellationToken cancellationToken)
        {
            string destinationPath = this.GetDirectoryPath();

            // The existence check and the registration receive the same destination path string.
            var validator = this._existingJobValidatorFactory.Create(this._transferServiceConnector,
                destinationPath, this._request.TransferJobId);
            bool jobExist = await validator.JobAlreadyExistsAsync().ConfigureAwait(false);

            if (!jobExist)
            {
                // Runs only when the validator returns false; an exception from the validator
                // propagates and skips this call.
                await this._transferServiceConnector.RegisterUploadJobAsync(this._request.TransferJobId, destinationPath, null)
                    .ConfigureAwait(false);
            }

            return payload;
        }

        private string GetDirectoryPath()
        {
            return this._request.Destination.Path;
        }
    }
}
