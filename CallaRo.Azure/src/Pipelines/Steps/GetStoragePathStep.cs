namespace CallaRo.Azure.Pipelines.Steps
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using CallaRo.Azure.Transfer;
    using Serilog;

    /// <summary>
    /// Represents the step that communicate with TS to get underlying storage path
    /// based on provided transfer job ID.
    /// </summary>
    internal sealed class GetStoragePathStep : ShortRunningStep
    {
        private readonly IStoragePathProvider _storagePathProvider;

        public GetStoragePathStep(Guid transferJobId, IStoragePathProvider storagePathProvider, ILogger logger)
            : base(transferJobId, logger)
        {
            this._storagePathProvider = storagePathProvider;
        }

        public override string Name => "Storage Path Translation";

        /// <inheritdoc/>
        protected override async Task<PipelinePayload> ExecuteImplAsync(PipelinePayload payload, CancellationToken cancellationToken)
        {
            // Overwrites any storage path already on the payload with the one the transfer service
            // returns for this job.
            payload.DataLakeStoragePath = await this._storagePathProvider.GetStoragePathAsync(this.TransferJobId).ConfigureAwait(false);
            return payload;
        }
    }
}
