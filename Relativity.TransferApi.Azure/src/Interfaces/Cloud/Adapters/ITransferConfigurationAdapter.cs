/*
 * Maps TransferOptions onto the Data Movement options object for each of four transfer kinds.
 */
using Microsoft.Azure.Storage.DataMovement;
using Relativity.TransferApi.Interfaces;

namespace Relativity.TransferApi.Azure.Interfaces.Cloud.Adapters
{
    internal interface ITransferConfigurationAdapter
    {
        UploadDirectoryOptions AdaptForDirectoryUpload(TransferOptions transferOptions);
        
        /// <summary>
        /// Unlike the others, the file-upload options are built without any TransferOptions input.
        /// </summary>
        UploadOptions AdaptForFileUpload();
        
        DownloadDirectoryOptions AdaptForDirectoryDownload(TransferOptions transferOptions);

        DownloadOptions AdaptForFileDownload(TransferOptions transferOptions);
    }
}
