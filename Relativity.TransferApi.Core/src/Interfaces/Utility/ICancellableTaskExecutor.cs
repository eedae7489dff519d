using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.Utility;
using Serilog;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Relativity.TransferApi.Core.Interfaces.Utility
{
	internal interface ICancellableTaskExecutor
	{
		/// <summary>
		/// TException needs a parameterless constructor so the executor can create it itself.
		/// </summary>
		Task<T> ExecuteAsync<T, TException>(Func<CancellationToken, Task<T>> cancellableTaskCreator)
			where TException : Exception, new();
	}
}
