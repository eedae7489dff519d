/*
 * Runs the empty-directory part of a transfer between a source and a destination node within a
 * transfer context, returning a cancellable RawTransferResult.
 */
using System.Threading;
using System.Threading.Tasks;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core.Interfaces.Transfers;
using Relativity.TransferApi.Core.Transfers;

namespace Relativity.TransferApi.Azure.Interfaces.Transfers.EmptyDirectories
{
    internal interface IEmptyDirectoriesTransferManager
    {
        Task<RawTransferResult> ExecuteAsync(
            INode source,
            INode destination,
            ITransferContext context,
            CancellationToken cancellationToken);
    }
}
