/*
 * Builds a cloud input that pairs two read-only references, derived from an empty source directory
 * and the source and destination roots.
 */
using Relativity.DataTransfer.Nodes;

namespace Relativity.TransferApi.Azure.Interfaces.Transfers.EmptyDirectories
{
    using Relativity.TransferApi.Azure.Cloud.Adapters.Dto;
    using Relativity.TransferApi.Interfaces.Dto;

    internal interface IEmptyDirectoryRequestCreator
    {
        CloudInput<IReadOnlyReference, IReadOnlyReference> CreateRequest(
            INode emptyDirectoryOnSource, 
            INode sourceRoot, 
            INode destinationRoot);
    }
}
