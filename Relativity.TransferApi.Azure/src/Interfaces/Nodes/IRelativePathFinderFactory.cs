/*
 * Supplies an IRelativePathFinder.
 */
using Relativity.TransferApi.Core.Interfaces.Nodes;

namespace Relativity.TransferApi.Azure.Interfaces.Nodes
{
    internal interface IRelativePathFinderFactory
    {
        IRelativePathFinder Create();
    }
}
