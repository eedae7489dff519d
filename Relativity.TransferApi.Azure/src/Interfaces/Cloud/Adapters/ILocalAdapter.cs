/*
 * Maps a source node to a single string form.
 */
using Relativity.DataTransfer.Nodes;

namespace Relativity.TransferApi.Azure.Interfaces.Cloud.Adapters
{
    internal interface ILocalAdapter
    {
        string Adapt(INode source);
    }
}
