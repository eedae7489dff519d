using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.Interfaces.Transfers.ProgressReporting;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Transfers;
using Relativity.TransferApi.Interfaces.Dto;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Relativity.TransferApi.Core.Interfaces.Transfers
{
	internal interface ITransferExecutor : IDisposable
	{
		/// <summary>
		/// Unlike ITransferEngine this returns the TransferResult type, and the executor itself is
		/// disposable.
		/// </summary>
		Task<TransferResult> ExecuteAsync(ITransfer transfer, CancellationToken cancellationToken);
	}
}
