/*
 * Turns a node-model directory or file into an Azure Storage blob reference asynchronously, with
 * the overload picked by the argument's static type.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Azure.Storage.Blob;
using Relativity.DataTransfer.Nodes;

namespace Relativity.TransferApi.Azure.Interfaces.Cloud.Adapters.Blob
{
    internal interface IBlobReferenceAdapter
    {
        Task<CloudBlobDirectory> AdaptAsync(IDirectory destination, CancellationToken cancellationToken);
        
        Task<CloudBlob> AdaptAsync(IFile destination, CancellationToken cancellationToken);
    }
}
