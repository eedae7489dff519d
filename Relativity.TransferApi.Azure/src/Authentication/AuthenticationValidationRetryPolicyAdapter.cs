/*
 * Builds the retry policy for authentication validation calls. Every exception is retried except
 * an Azure RequestFailedException with status 403, which the policy does not handle, so a
 * forbidden response is not retried.
 */
using System;
using Polly;
using Relativity.TransferApi.Core.Utility.Adapters;
using Serilog;

namespace Relativity.TransferApi.Azure.Authentication
{
	internal class AuthenticationValidationRetryPolicyAdapter : RetryPolicyAdapterBase
	{
		public AuthenticationValidationRetryPolicyAdapter(ILogger logger)
			: base(logger, "authentication validation")
		{
		}

		protected override PolicyBuilder DefinePolicyBuilderHook()
		{
			return Policy.Handle<Exception>(ThatIsNotRequestFailedDueToForbidden);
		}

		private static bool ThatIsNotRequestFailedDueToForbidden(Exception exception)
		{
			return !(exception is global::Azure.RequestFailedException { Status: 403 });
		}
	}
}
