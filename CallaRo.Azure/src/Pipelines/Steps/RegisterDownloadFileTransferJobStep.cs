/*
 * Registers a download-file job with the transfer service unless the file validator reports that
 * one already exists. The request's source path is split at its last backslash into a directory
 * and a file name. Both the existence check and the registration receive that pair along with the
 * transfer job ID. The payload comes back unchanged.
 */
namespace CallaRo.Azure.Pipelines.Steps
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using CallaRo.Azure.Interfaces.Pipelines.Common.Validators.Factories;
    using CallaRo.Core.Interfaces.Backend.Connectors;
    using CallaRo.Core.Transfer.Job;
    using Serilog;

    internal sealed class RegisterDownloadFileTransferJobStep : ShortRunningStep
    {
        private readonly ITransferServiceConnector _transferServiceConnector;
        private readonly IExistingFileTransferJobValidatorFactory _existingJobValidatorFactory;
        private readonly TransferSingleItemRequest _request;

        public RegisterDownloadFileTransferJobStep(TransferSingleItemRequest request, ITransferServiceConnector transferServiceConnector, IExistingFileTransferJobValidatorFactory existingJobValidatorFactory, ILogger logger)
            : base(request.TransferJobId, logger)
        {
            this._request = request;
            this._transferServiceConnector = transferServiceConnector;
            this._existingJobValidatorFactory = existingJobValidatorFactory;
        }

        public override string Name => "Register a download file transfer job";

        protected override async Task<PipelinePayload> ExecuteImplAsync(PipelinePayload payload,
            CancellationToken cancellationToken)
        {
            (string sourceDirectoryPath, string sourceFilename) = this.GetSourcePath();

            // The file validator factory takes the file name as an extra argument beyond what the
            // directory validator factories receive.
            var validator = this._existingJobValidatorFactory.Create(this._transferServiceConnector,
                sourceDirectoryPath, this._request.TransferJobId, sourceFilename);
            bool jobExist = await validator.JobAlreadyExistsAsync().ConfigureAwait(false);

            if (!jobExist)
            {
                await this._transferServiceConnector.RegisterDownloadFileJobAsync(this._request.TransferJobId,
                    sourceDirectoryPath, sourceFilename, null)
                    .ConfigureAwait(false);
            }

            return payload;
        }

        private (string sourceDirectoryPath, string sourceFilename) GetSourcePath()
        {
            // Example: dir\sub\a.txt gives directory dir\sub and file name a.txt. With no
            // backslash, LastIndexOf returns -1 and Substring(0, -1) throws
            // ArgumentOutOfRangeException before the service is contacted. A trailing backslash
            // yields an empty file name.
            string sourceDirectoryPath =
                this._request.Source.Path.Substring(0, this._request.Source.Path.LastIndexOf("\\", StringComparison.CurrentCulture));
            string sourceFilename = this._request.Source.Path.Substring(this._request.Source.Path.LastIndexOf("\\", StringComparison.CurrentCulture) + 1);

            return (sourceDirectoryPath, sourceFilename);
        }
    }
}
