/*
 * Wraps a Data Lake file system client, exposing path listing and directory client lookup.
 */
using System.Threading;
using Azure;
using Azure.Storage.Files.DataLake;
using Azure.Storage.Files.DataLake.Models;

namespace Relativity.TransferApi.Azure.Interfaces.Cloud.DataLake
{
    internal interface IDataLakeFileSystemClientWrapper
    {
        /// <summary>
        /// By default, path is null, listing is not recursive and user principal names are not
        /// requested, so a bare call lists only the top level.
        /// </summary>
        AsyncPageable<PathItem> GetPathsAsync(
            string path = null,
            bool recursive = false,
            bool userPrincipalName = false,
            CancellationToken cancellationToken = default);
        
        DataLakeDirectoryClient GetDirectoryClient(string directoryName);
    }
}
