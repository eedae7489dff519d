/*
 * Runs the rest of the handler chain inside the transient HTTP error policy, so whatever that
 * policy retries or handles applies to each request passing through.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Polly;
using CallaRo.Core.Interfaces.Utility.Policies;

namespace CallaRo.Core.Backend.Connectors.DelegatingHandlers
{
	internal class TransientErrorsHandler : DelegatingHandler
	{
		private readonly ITransientHttpErrorPolicyProvider _policyProvider;

		public TransientErrorsHandler(ITransientHttpErrorPolicyProvider policyProvider)
		{
			this._policyProvider = policyProvider;
		}

		#region CORE
		/// <inheritdoc />
		protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
			CancellationToken cancellationToken)
		{
			// A new policy is requested from the provider for every request.
			return this._policyProvider.Create().ExecuteAsync(() => base.SendAsync(request, cancellationToken));
		}

		#endregion
	}
}
