/*
 * Decorates another engine by running its ExecuteAsync inside a Polly async policy, so a failing
 * attempt can be repeated as that policy decides.
 */
namespace Relativity.TransferApi.Core.Enumeration
{
	using System.Threading;
	using System.Threading.Tasks;

	using Polly;

	using TransferApi.Core.Enumeration.Dto;
	using TransferApi.Core.Interfaces.Enumeration;

	internal class EnumerationEngineWithRetryPolicy : IEnumerationEngine
	{
		private readonly IEnumerationEngine _enumerationEngine;
		private readonly IAsyncPolicy _retryPolicy;

		public EnumerationEngineWithRetryPolicy(IEnumerationEngine enumerationEngine, IAsyncPolicy retryPolicy)
		{
			_enumerationEngine = enumerationEngine;
			_retryPolicy = retryPolicy;
		}

		public async Task<EnumerationResult> ExecuteAsync(IEnumerationJob enumerationJob, CancellationToken cancellationToken)
		{
			// A retried attempt runs the whole inner ExecuteAsync again with the same job and
			// token. The policy's own cancellation token is not passed through.
			return await _retryPolicy.ExecuteAsync(() => _enumerationEngine.ExecuteAsync(enumerationJob, cancellationToken)).ConfigureAwait(false);
		}
	}
}
