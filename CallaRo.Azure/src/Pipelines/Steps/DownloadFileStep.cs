/*
 * Downloads one file from data lake storage to the request's destination directory, using a TAPI
 * transfer client. TransferAsync first builds a source file node: the payload's
 * DataLakeStoragePath plus the last backslash-separated segment of request.Source.Path. It then
 * builds a destination node with the same name, timestamp and size under the converted destination
 * directory. It adapts retry, overwrite, speed and connection options and runs the download.
 * Failures are mapped to item exceptions that carry the requested source path.
 */
namespace CallaRo.Azure.Pipelines.Steps
{
    using System;
    using System.Linq;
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
    using CallaRo.Interfaces.Paths;
    using Relativity.TransferApi.Interfaces;
    using Relativity.TransferApi.Interfaces.Exceptions;
    using Serilog;

    /// <summary>
    /// Represents a file download from the Azure file system.
    /// </summary>
    internal class DownloadFileStep : TapiTransferStep
    {
        private readonly IPathToNodeConverter _pathToNodeConverter;
        private readonly ITapiClientFactory _tapiClientFactory;
        private readonly DownloadFileJobRequest _request;

        public DownloadFileStep(DownloadFileJobRequest request, IPathToNodeConverter pathToNodeConverter, ITapiProgressObservableFactory tapiProgressObservableFactory, 
            ITapiClientFactory tapiClientFactory, ITapiTransferResultAdapter tapiTransferResultAdapter, IJobUpdateForTransferAdapterFactory jobUpdateForTransferAdapterFactory, ILogger logger)
            : base(request, tapiProgressObservableFactory, tapiTransferResultAdapter, jobUpdateForTransferAdapterFactory, logger)
        {
            this._request = request;
            this._pathToNodeConverter = pathToNodeConverter;
            this._tapiClientFactory = tapiClientFactory;
        }

        protected override async Task<global::Relativity.TransferApi.Interfaces.Dto.TransferResult> TransferAsync(PipelinePayload payload,
            ITransferStatusHandler statusHandler, CancellationToken cancellationToken)
        {
            // Both nodes, the client and the options are built before the try, so anything thrown
            // while building them propagates unwrapped rather than as an item exception.
            IFile sourceFile = this.AdaptSourceFilePath(payload);
            IFile destinationFile = this.AdaptDestinationFilePath(sourceFile);

            ITransferClient transferClient = this._tapiClientFactory.Create(statusHandler);
            global::Relativity.TransferApi.Interfaces.TransferOptions tapiTransferOptions = this.AdaptTransferOptions();

            try
            {
                return await transferClient.DownloadFileAsync(this._request.TransferJobId, sourceFile, destinationFile,
                    tapiTransferOptions, cancellationToken);
            }
            catch (FileSkippedException ex)
            {
                this.Logger
                    .WithSensitiveData(LoggerProperty.RequestedFilesharePath, this._request.Source.Path)
                    .WithSensitiveData(LoggerProperty.RequestedStoragePath, sourceFile.GetFullPath())
                    .Error(ex, "Requested file already exists on destination side.");

                // An existing target file is reported as a skip, not a failure, using the
                // FileAlreadyExistOnTargetPath code with the original exception as inner.
                throw new ItemSkippedException(TransferJobErrorCode.FileAlreadyExistOnTargetPath, this._request.Source.Path, ex);
            }
            catch (TapiException ex)
            {
                this.Logger
                    .WithSensitiveData(LoggerProperty.RequestedFilesharePath, this._request.Source.Path)
                    .WithSensitiveData(LoggerProperty.RequestedStoragePath, sourceFile.GetFullPath())
                    .Error(ex, "Failed to download file due to TAPI exception.");

                // TapiException and, in the last catch, any other exception both become
                // ItemFailedException with TapiFileTransferFailed. Only the log message tells them
                // apart.
                throw new ItemFailedException(TransferJobErrorCode.TapiFileTransferFailed, this._request.Source.Path, ex);
            }
            catch (Exception ex)
            {
                this.Logger
                    .WithSensitiveData(LoggerProperty.RequestedFilesharePath, this._request.Source.Path)
                    .WithSensitiveData(LoggerProperty.RequestedStoragePath, sourceFile.GetFullPath())
                    .Error(ex, "Failed to download file due to general exception.");

                throw new ItemFailedException(TransferJobErrorCode.TapiFileTransferFailed, this._request.Source.Path, ex);
            }
        }

        /// <summary>
        /// Carries fewer settings than the directory step. There is no SkipTopLevelDirectory,
        /// exclusion policy or empty-directory behavior, only retry, overwrite and download speed,
        /// plus the HTTP connection limit set after construction.
        /// </summary>
        private global::Relativity.TransferApi.Interfaces.TransferOptions AdaptTransferOptions()
        {
            var transferOptions = new global::Relativity.TransferApi.Interfaces.TransferOptions
                {
                    RetryPolicy = this._request.TransferOptions.TransferRetryPolicyDefinition.AdaptTransferRetryPolicy(),
                    OverwritePolicy = this._request.TransferOptions.CustomOverwritePolicy.AdaptOverwritePolicy(this._request.TransferOptions.OverwritePolicy),
                    MaximumDownloadSpeed = this._request.TransferOptions.MaximumSpeed
                };

            transferOptions.SetMaxHttpConnections(this._request.TransferOptions.MaxHttpConnections);

            return transferOptions;
        }

        /// <summary>
        /// The destination keeps the source node's name, Modified and Size.
        /// GetFilePathFromUltimateStorage sets those to the current local time and 0, so those are
        /// the values passed on.
        /// </summary>
        private IFile AdaptDestinationFilePath(IFile sourceFile)
        {
            IDirectory destinationPath = this._pathToNodeConverter.ToDirectoryNode(this._request.Destination, true);
            return new FileNode(sourceFile.Name, destinationPath, sourceFile.Modified, sourceFile.Size);
        }

        private IFile AdaptSourceFilePath(PipelinePayload pipelinePayload)
        {
            return this.GetFilePathFromUltimateStorage(pipelinePayload, this._request.Source);
        }

        /// <summary>
        /// Only the file name comes from sourcePath; the directory is the payload's storage URI.
        /// Example: dir\sub\report.txt yields report.txt inside the storage directory. A path with
        /// no backslash is used whole as the name, and one ending in a backslash gives an empty
        /// name.
        /// </summary>
        private IFile GetFilePathFromUltimateStorage(PipelinePayload pipelinePayload, PathBase sourcePath)
        {
            string[] splitedPath = sourcePath.Path.Split('\\');
            IDirectory directoryNode = pipelinePayload.DataLakeStoragePath.ToDirectoryNode(this.Logger);

            // The timestamp and size are set here rather than read from storage.
            return new FileNode(splitedPath.Last(), directoryNode, DateTime.Now, 0L);
        }
    }
}
