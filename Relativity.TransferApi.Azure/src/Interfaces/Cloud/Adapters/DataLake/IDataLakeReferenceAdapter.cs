/*
 * Computes an absolute path string for a node from the source and destination roots, shaped by
 * PathFormatOptions.
 */
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Azure.Cloud.Adapters.DataLake;

namespace Relativity.TransferApi.Azure.Interfaces.Cloud.Adapters.DataLake
{
    internal interface IDataLakeReferenceAdapter
    {
        string GetAbsolutePath(
            INode currentNode, 
            INode sourceRoot, 
            INode destinationRoot, 
            PathFormatOptions pathFormatOptions
        );
    }
}
