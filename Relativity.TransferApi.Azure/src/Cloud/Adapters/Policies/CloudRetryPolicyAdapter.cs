/*
 * Turns a RetryPolicyDefinition into an Azure Storage IRetryPolicy by switching on its policy
 * type. The definition's backoff and attempt count go to the linear or exponential wrapper, and
 * NoRetry ignores them.
 */
using System;
using Microsoft.Azure.Storage.RetryPolicies;
using Relativity.TransferApi.Interfaces.Policies;
using Serilog;

namespace Relativity.TransferApi.Azure.Cloud.Adapters.Policies
{
	internal class CloudRetryPolicyAdapter
	{
		private readonly ILogger _logger;

		public CloudRetryPolicyAdapter(ILogger logger)
		{
			_logger = logger;
		}

		public IRetryPolicy Adapt(RetryPolicyDefinition policyDefinition)
		{
			switch (policyDefinition.PolicyType)
			{
				case RetryPolicyType.NoRetry:
					return new NoRetry();
				case RetryPolicyType.Linear:
					return new LinearRetryPolicy(policyDefinition.DeltaBackoff, policyDefinition.MaxAttempts, _logger);
				case RetryPolicyType.Exponential:
					return new ExponentialRetryPolicy(policyDefinition.DeltaBackoff, policyDefinition.MaxAttempts, _logger);
				default:
					// Any policy type other than the three listed throws instead of falling back
					// to a default.
					throw new ArgumentOutOfRangeException("policyDefinition");
			}
		}
	}
}
