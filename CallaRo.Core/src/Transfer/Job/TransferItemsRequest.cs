using System;
using System.Collections.Generic;
using CallaRo.Interfaces.Paths;

namespace CallaRo.Core.Transfer.Job
{
	/// <summary>
	/// A request to do a batch transfer operation.
	/// </summary>
	/// <param name="TransferJobId">The Job's Unique Identifier.</param>
	/// <param name="Sources">The source paths.</param>
	/// <param name="RootDestination">The Root destination.</param>
	/// <param name="Direction">The direction of the transfer.</param>
	internal abstract record TransferItemsRequest(Guid TransferJobId, IAsyncEnumerable<TransferEntity> Sources, PathBase RootDestination, TransferDirection Direction) : TransferRequest(TransferJobId, RootDestination, Direction);
}
