using System.Threading.Tasks;
using System.Threading;
using System;

namespace Relativity.TransferApi.Core.Interfaces.Transfers
{
	internal interface ITaskExecutor
	{
		/// <summary>
		/// Runs both; the first failure cancels the other and is rethrown.
		/// </summary>
		Task<(T1, T2)> WhenEssentialAsync<T1, T2>(Func<CancellationToken, Task<T1>> first, Func<CancellationToken, Task<T2>> second, CancellationToken cancellationToken);

		/// <summary>
		/// Runs both to their end, whatever happens to the other, then rethrows a failure.
		/// </summary>
		Task<(T1, T2)> WhenBothAsync<T1, T2>(Func<CancellationToken, Task<T1>> first, Func<CancellationToken, Task<T2>> second, CancellationToken cancellationToken);
	}
}
