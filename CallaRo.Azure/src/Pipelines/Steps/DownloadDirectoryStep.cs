/*
 * Downloads a whole directory from the data lake storage location on the pipeline payload into the
 * request's destination, using a TAPI transfer client. Validate adds a non-null check on
 * payload.DataLakeStoragePath to the base checks. TransferAsync reads that same URI as the
 * download source; among these steps, GetStoragePathStep is the one that assigns it.
 * DownloadDirectoryAsync builds the source and target nodes and the adapted TAPI options, then
 * runs the download. A TapiException from the download becomes an ItemFailedException keyed to the
 * request's source path.
 */
namespace CallaRo.Azure.Pipelines.Steps
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using Relativity.DataTransfer.Nodes;
    using CallaRo.Azure.Interfaces;
    using CallaRo.Azure.Interfaces.Transfer.Tapi.ProgressAdapters;
    using CallaRo.Azure.Utility;
    using CallaRo.Azure.Utility.Adapters;
    using CallaRo.Azure.Utility.Extensions;
    using CallaRo.Core.Extensions;
    using CallaRo.Core.Logging;
    using CallaRo.Core.Transfer.Job;
    using CallaRo.Interfaces.Exceptions;
    using CallaRo.Interfaces.Options;
    using Relativity.TransferApi.Interfaces;
    using Serilog;

    /// <summary>
    /// Represents transferring a whole directory.
    /// </summary>
    internal class DownloadDirectoryStep : TapiTransferStep
    {
        private readonly IPathToNodeConverter _pathToNodeConverter;
        private readonly DownloadDirectoryJobRequest _request;
        private readonly ITapiClientFactory _tapiClientFactory;
        /// <summary>
        /// Taken once from request.TransferOptions in the constructor; AdaptTransferOptions reads
        /// every download setting from it.
        /// </summary>
        private readonly DownloadDirectoryOptions _transferOptions;

        public DownloadDirectoryStep(DownloadDirectoryJobRequest request, IPathToNodeConverter pathToNodeConverter,
            ITapiProgressObservableFactory tapiProgressObservableFactory, ITapiClientFactory tapiClientFactory,
            ITapiTransferResultAdapter tapiTransferResultAdapter, IJobUpdateForTransferAdapterFactory jobUpdateAdapterFactory, ILogger logger)
            : base(request, tapiProgressObservableFactory, tapiTransferResultAdapter, jobUpdateAdapterFactory, logger)
        {
            this._request = request;
            this._transferOptions = request.TransferOptions;
            this._pathToNodeConverter = pathToNodeConverter;
            this._tapiClientFactory = tapiClientFactory;
        }

        protected override async Task<global::Relativity.TransferApi.Interfaces.Dto.TransferResult> TransferAsync(PipelinePayload payload,
            ITransferStatusHandler statusHandler, CancellationToken cancellationToken)
        {
            Uri storageUri = GetUltimateStoragePath(payload);

            return await this.DownloadDirectoryAsync(statusHandler, storageUri, cancellationToken).ConfigureAwait(false);
        }

        protected override void Validate(PipelinePayload payload)
        {
            base.Validate(payload);

            // Checks the URI that GetUltimateStoragePath hands to the download. The base checks
            // run first.
            payload.DataLakeStoragePath.RequireNonNull(nameof(payload.DataLakeStoragePath));
        }

        private async Task<global::Relativity.TransferApi.Interfaces.Dto.TransferResult> DownloadDirectoryAsync(
            ITransferStatusHandler statusHandler, Uri storageUri, CancellationToken cancellationToken)
        {
            // A new client is created on every call and bound to the status handler passed in.
            ITransferClient transferClient = this._tapiClientFactory.Create(statusHandler);

            // The download source is the storage URI, not request.Source. request.Source.Path
            // appears only in the log entry and the exception below.
            IDirectory sourceNode = storageUri.ToDirectoryNode(this.Logger);
            IDirectory targetNode = this._pathToNodeConverter.ToDirectoryNode(this._request.Destination, true);
            global::Relativity.TransferApi.Interfaces.TransferOptions tapiTransferOptions = this.AdaptTransferOptions();

            try
            {
                return await transferClient.DownloadDirectoryAsync(this._request.TransferJobId, sourceNode, targetNode,
                    tapiTransferOptions, cancellationToken);
            }
            catch (global::Relativity.TransferApi.Interfaces.Exceptions.TapiException ex)
            {
                // Both paths are attached through WithSensitiveData: the requested fileshare path
                // from the request and the full storage path of the source node.
                this.Logger
                    .WithSensitiveData(LoggerProperty.RequestedFilesharePath, this._request.Source.Path)
                    .WithSensitiveData(LoggerProperty.RequestedStoragePath, sourceNode.GetFullPath())
                    .Error(ex, "Failed to download given directory due to transfer exception.");

                // Only TapiException is converted here, and the original is kept as the inner
                // exception. Other exception types pass through unwrapped. So do failures from
                // creating the client, nodes or options, because those run before the try.
                throw new ItemFailedException(TransferJobErrorCode.TapiException, this._request.Source.Path, ex);
            }
        }

        /// <summary>
        /// Maps DownloadDirectoryOptions onto TAPI TransferOptions field by field.
        /// SkipTopLevelDirectory is copied. Retry, exclusion and overwrite policies go through
        /// adapter extensions. SkipTransferringEmptyDirectories becomes the Behavior value, and
        /// MaximumSpeed becomes MaximumDownloadSpeed.
        /// </summary>
        private global::Relativity.TransferApi.Interfaces.TransferOptions AdaptTransferOptions()
        {
            var transferOptions = new global::Relativity.TransferApi.Interfaces.TransferOptions
                { 
                    SkipTopLevelDirectory = this._transferOptions.SkipTopLevelDirectory,
                    RetryPolicy = this._transferOptions.TransferRetryPolicyDefinition.AdaptTransferRetryPolicy(),
                    ExclusionPolicy = this._transferOptions.ExclusionPolicy.AdaptExclusionPolicy(),
                    OverwritePolicy = this._transferOptions.CustomOverwritePolicy.AdaptOverwritePolicy(this._transferOptions.OverwritePolicy),
                    Behavior = this._transferOptions.SkipTransferringEmptyDirectories.AdaptTransferBehavior(),
                    MaximumDownloadSpeed = this._transferOptions.MaximumSpeed
                };

            // The HTTP connection limit is applied through an extension method after construction,
            // not in the initializer.
            transferOptions.SetMaxHttpConnections(this._transferOptions.MaxHttpConnections);

            return transferOptions;
        }

        /// <summary>
        /// Returns payload.DataLakeStoragePath as is; no path segments are appended.
        /// </summary>
        private static Uri GetUltimateStoragePath(PipelinePayload payload)
        {
            return payload.DataLakeStoragePath;
        }
    }
}
