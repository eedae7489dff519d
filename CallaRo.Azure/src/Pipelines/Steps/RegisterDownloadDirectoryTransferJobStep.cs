/*
 * Registers a download-directory job with the transfer service for the request's source directory.
 * The call is skipped when the directory validator reports a job already exists for that path and
 * transfer job ID. The payload is returned unchanged, so later steps see nothing from this step in
 * it.
 */
namespace CallaRo.Azure.Pipelines.Steps
{
    using System.Threading;
    using System.Threading.Tasks;
    using CallaRo.Azure.Interfaces.Pipelines.Common.Validators.Factories;
    using CallaRo.Core.Interfaces.Backend.Connectors;
    using CallaRo.Core.Transfer.Job;
    using Serilog;

    internal sealed class RegisterDownloadDirectoryTransferJobStep : ShortRunningStep
    {
        private readonly ITransferServiceConnector _transferServiceConnector;
        private readonly IExistingDirectoryTransferJobValidatorFactory _existingJobValidatorFactory;
        private readonly TransferSingleItemRequest _request;

        public RegisterDownloadDirectoryTransferJobStep(TransferSingleItemRequest request, ITransferServiceConnector transferServiceConnector, IExistingDirectoryTransferJobValidatorFactory existingJobValidatorFactory, ILogger logger)
            : base(request.TransferJobId, logger)
        {
            this._request = request;
            this._transferServiceConnector = transferServiceConnector;
            this._existingJobValidatorFactory = existingJobValidatorFactory;
        }

        public override string Name => "Register Download Directory Job";

        protected override async Task<PipelinePayload> ExecuteImplAsync(PipelinePayload payload,
            CancellationToken cancellationToken)
        {
            // Unlike the upload steps, both the existence check and the registration key on the
            // source path, used as given.
            string sourceDirectoryPath = this._request.Source.Path;

            var validator = this._existingJobValidatorFactory.Create(this._transferServiceConnector,
                sourceDirectoryPath, this._request.TransferJobId);
            // Only a false result leads to registration. An exception from the validator
            // propagates and skips registration.
            bool jobExist = await validator.JobAlreadyExistsAsync().ConfigureAwait(false);

            if (!jobExist)
            {
                await this._transferServiceConnector
                    .RegisterDownloadDirectoryJobAsync(this._request.TransferJobId, sourceDirectoryPath, null)
                    .ConfigureAwait(false);
            }

            return payload;
        }
    }
}
