/*
 * Pairs a source and a destination node into a CloudInput for four transfer kinds, generic over
 * the directory and file reference types. In uploads the string sits in the first type argument,
 * and in downloads it sits in the second.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Azure.Storage.Blob;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Azure.Cloud.Adapters.Dto;

namespace Relativity.TransferApi.Azure.Interfaces.Cloud.Adapters
{
    internal interface ICloudInputAdapter<TDirectory, TFile>
    {
        Task<CloudInput<string, TDirectory>> AdaptForDirectoryUploadAsync(
            INode source, 
            INode destination, 
            CancellationToken cancellationToken
        );

        Task<CloudInput<string, TFile>> AdaptForFileUploadAsync(
            INode source,
            INode destination,
            CancellationToken cancellationToken
        );

        Task<CloudInput<TDirectory, string>> AdaptForDirectoryDownloadAsync(
            INode source,
            INode destination,
            CancellationToken cancellationToken
        );

        /// <summary>
        /// The download-file result is fixed to CloudBlob rather than TFile, so every
        /// implementation must produce a blob reference here.
        /// </summary>
        Task<CloudInput<CloudBlob, string>> AdaptForFileDownloadAsync(
            INode source,
            INode destination,
            CancellationToken cancellationToken
        );
    }
}
