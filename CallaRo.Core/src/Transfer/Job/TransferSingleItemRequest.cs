/*
 * Narrows a transfer request to one that has a single source path.
 */
namespace CallaRo.Core.Transfer.Job
{
    using System;

    using CallaRo.Interfaces.Paths;

    internal abstract record TransferSingleItemRequest(Guid TransferJobId, PathBase Source, PathBase Destination, TransferDirection Direction)
        : TransferRequest(TransferJobId, Destination, Direction);
}
