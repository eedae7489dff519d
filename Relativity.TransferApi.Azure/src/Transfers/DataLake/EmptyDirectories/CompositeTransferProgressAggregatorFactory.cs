/*
 * Creates a new CompositeTransferProgressAggregator for the given correlation id on each call, and
 * holds no state of its own.
 */
using System;
using Relativity.TransferApi.Azure.Interfaces.Transfers.DataLake;

namespace Relativity.TransferApi.Azure.Transfers.DataLake.EmptyDirectories
{
	internal class CompositeTransferProgressAggregatorFactory : ICompositeTransferProgressAggregatorFactory
	{
		public ICompositeTransferProgressAggregator Create(Guid correlationId) =>
			new CompositeTransferProgressAggregator(correlationId);
	}
}
