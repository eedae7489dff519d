/*
 * Extends the generic cloud input adapter with blob directory and blob types, and adds an upload
 * of an arbitrary item stream into one root directory.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Azure.Storage.Blob;
using Microsoft.Azure.Storage.DataMovement.Dto;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Azure.Cloud.Adapters.Dto;

namespace Relativity.TransferApi.Azure.Interfaces.Cloud.Adapters.Blob
{
    internal interface ICloudInputBlobAdapter :
        ICloudInputAdapter<CloudBlobDirectory, CloudBlob>
    {
        /// <summary>
        /// Two TransferItem types meet here: the parameter is fully qualified because the Data
        /// Movement Dto using also brings in a TransferItem, and that Data Movement type is the one
        /// returned.
        /// </summary>
        Task<CloudInput<IEnumerable<TransferItem>, CloudBlobDirectory>> AdaptForItemsUploadAsync(
            IAsyncEnumerable<Relativity.TransferApi.Interfaces.Dto.TransferItem> items,
            IDirectory rootDestination,
            CancellationToken cancellationToken);
    }
}
