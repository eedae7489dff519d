/*
 * Registers a cloud upload job with the transfer service unless a validator reports that one
 * already exists for the destination path and transfer job ID. When the validator says it exists,
 * no registration call is made. The payload passes through unchanged either way.
 */
namespace CallaRo.Azure.Pipelines.Steps
{
    using System.Threading;
    using System.Threading.Tasks;
    using CallaRo.Azure.Interfaces.Pipelines.Common.Validators.Factories;
    using CallaRo.Core.Interfaces.Backend.Connectors;
    using CallaRo.Core.Transfer.Job;
    using Serilog;

    internal class RegisterCloudUploadJobStep : ShortRunningStep
    {
        private readonly ITransferServiceConnector _transferServiceConnector;
        private readonly IExistingDirectoryTransferJobValidatorFactory _existingJobValidatorFactory;
        private readonly CloudUploadRequest _request;

        public RegisterCloudUploadJobStep(CloudUploadRequest request, ITransferServiceConnector transferServiceConnector, IExistingDirectoryTransferJobValidatorFactory existingJobValidatorFactory, ILogger logger)
            : base(request.TransferJobId, logger)
        {
            this._request = request;
            this._transferServiceConnector = transferServiceConnector;
            this._existingJobValidatorFactory = existingJobValidatorFactory;
        }

        /// <summary>
        /// Shares its Name with RegisterUploadTransferJobStep, so the two steps cannot be told
        /// apart by name alone.
        /// </summary>
        public override string Name => "Register Upload Job";
        protected override async Task<PipelinePayload> ExecuteImplAsync(PipelinePayload payload,
            CancellationToken cancellationToken)
        {
            string destinationPath = this.GetDirectoryPath();

            // The existence check keys only on the destination path and job ID, while the
            // registration below also sends request.Source.Path.
            var validator = this._existingJobValidatorFactory.Create(this._transferServiceConnector,
                destinationPath, this._request.TransferJobId);
            bool jobExist = await validator.JobAlreadyExistsAsync().ConfigureAwait(false);

            if (!jobExist)
            {
                // Runs only when the validator returns false. An exception from the validator
                // propagates and skips registration.
                await this._transferServiceConnector
                    .RegisterCloudUploadJobAsync(this._request.TransferJobId, destinationPath, this._request.Source.Path, null)
                    .ConfigureAwait(false);
            }

            return payload;
        }

        private string GetDirectoryPath()
        {
            // The destination path is used exactly as given in the request.
            return this._request.Destination.Path;
        }
    }
}
