/*
 * Turns Data Lake path data into nodes, either under a parent or by re-shaping a directory node
 * itself with an emptiness flag.
 */
using Azure.Storage.Files.DataLake.Models;
using Relativity.DataTransfer.Nodes;

namespace Relativity.TransferApi.Azure.Interfaces.Enumeration
{
    internal interface IPathItemAdapter
    {
        INode Adapt(string name, INode parent, PathProperties pathProperties);
        
        INode Adapt(PathItem pathItem, INode parent);

        INode AdaptSelf(IDirectory selfNode, bool isEmpty);
    }
}
