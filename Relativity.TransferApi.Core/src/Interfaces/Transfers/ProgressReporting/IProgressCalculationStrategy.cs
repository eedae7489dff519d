using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.Extensions;
using Relativity.TransferApi.Core.Transfers;
using Relativity.TransferApi.Core.Transfers.ProgressReporting;
using System;

namespace Relativity.TransferApi.Core.Interfaces.Transfers.ProgressReporting
{
	internal interface IProgressCalculationStrategy
	{
		/// <summary>
		/// Totals and result are nullable: progress may be unknown while the requested totals are
		/// not.
		/// </summary>
		float? CalculateProgress(long bytesTransferred, long itemsTransferred, long itemsFailed, long itemsSkipped, long? totalRequestedBytes, long? totalRequestedItems);
	}
}
