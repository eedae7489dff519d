/*
 * Asynchronously creates a CloudBlobClient for a storage base URI. Creation can be cancelled
 * through the token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Azure.Storage.Blob;

namespace Relativity.TransferApi.Azure.Interfaces.Cloud.Blob
{
    internal interface ICloudBlobClientFactory
    {
        Task<CloudBlobClient> CreateAsync(Uri baseUri, CancellationToken cancellationToken);
    }
}
