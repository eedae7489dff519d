using Polly;

namespace Relativity.TransferApi.Core.Interfaces.Retry
{
	internal interface IAsyncRetryPolicyProvider
	{
		/// <summary>
		/// A Polly policy for awaited calls, run with ExecuteAsync.
		/// </summary>
		IAsyncPolicy Create();
	}
}
