/*
 * Creates a progress aggregator bound to a transfer's correlation ID.
 */
using System;

namespace Relativity.TransferApi.Azure.Interfaces.Transfers.DataLake
{
    internal interface ICompositeTransferProgressAggregatorFactory
    {
        ICompositeTransferProgressAggregator Create(Guid correlationId);
    }
}
