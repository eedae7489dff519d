/*
 * Converts either a node or a raw path string into a formatted path string.
 */
using Relativity.DataTransfer.Nodes;

namespace Relativity.TransferApi.Azure.Interfaces.Cloud.Adapters.DataLake
{
    internal interface INodeToPathFormatAdapter
    {
        string Adapt(INode node);

        string Adapt(string path);
    }
}
