using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.Utility;
using Serilog;
using System.Threading;

namespace Relativity.TransferApi.Core.Interfaces.Utility
{
	internal interface ICancellableTaskExecutorFactory
	{
		/// <summary>
		/// Takes two tokens, internal and external, so either side can cancel.
		/// </summary>
		ICancellableTaskExecutor Create(CancellationToken internalCancellationToken, CancellationToken externalCancellationToken);
	}
}
