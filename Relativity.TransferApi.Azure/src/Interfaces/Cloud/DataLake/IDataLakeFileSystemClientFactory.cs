/*
 * Produces a file system client wrapper for a remote location node and a SAS token.
 */
using Relativity.DataTransfer.Nodes;

namespace Relativity.TransferApi.Azure.Interfaces.Cloud.DataLake
{
    internal interface IDataLakeFileSystemClientFactory
    {
        IDataLakeFileSystemClientWrapper Create(INode remoteLocation, string sasToken);
    }
}
