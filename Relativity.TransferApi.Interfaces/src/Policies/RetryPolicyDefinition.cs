using System;

namespace Relativity.TransferApi.Interfaces.Policies
{
	/// <summary>
	/// Configures a retry policy for supporting transient failures
	/// </summary>
	public sealed class RetryPolicyDefinition
	{
		/// <summary>
		/// The constructor is private, so instances come only from the three factory methods.
		/// Arguments are stored as given, with no range checks, so a negative backoff or attempt
		/// count is kept.
		/// </summary>
		private RetryPolicyDefinition(RetryPolicyType policyType, TimeSpan deltaBackoff, int maxAttempts)
		{
			PolicyType = policyType;
			DeltaBackoff = deltaBackoff;
			MaxAttempts = maxAttempts;
		}

		/// <summary>
		/// The type of retry policy
		/// </summary>
		public RetryPolicyType PolicyType { get; }

		/// <summary>
		/// The backoff interval for retrying when exponential backoff is requested
		/// </summary>
		public TimeSpan DeltaBackoff { get; }

		/// <summary>
		/// The maximum number of attempts to retry when policy type is <see cref="RetryPolicyDefinition.LinearPolicy(TimeSpan, int)"/> or <see cref="RetryPolicyDefinition.ExponentialPolicy(TimeSpan, int)"/>
		/// </summary>
		public int MaxAttempts { get; }

		/// <summary>
		/// Alias which creates a retry policy definition with type <see cref="RetryPolicyType.NoRetry"/>
		/// </summary>
		/// <returns></returns>
		public static RetryPolicyDefinition NoRetryPolicy() => new(RetryPolicyType.NoRetry, new TimeSpan(), 0);
		/// <summary>
		/// Alias which creates a retry policy definition with type <see cref="RetryPolicyType.Linear"/>
		/// </summary>
		/// <param name="deltaBackoff">The incremental interval between retries.</param>
		/// <param name="maxAttempts">The maximum number of retries to attempt.</param>
		/// <returns>An instantiated retry policy.</returns>
		public static RetryPolicyDefinition LinearPolicy(TimeSpan deltaBackoff, int maxAttempts) => new(RetryPolicyType.Linear, deltaBackoff, maxAttempts);
		/// <summary>
		/// Alias which creates a retry policy definition with type <see cref="RetryPolicyType.Exponential"/>
		/// </summary>
		/// <param name="deltaBackoff">The incremental interval between retries.</param>
		/// <param name="maxAttempts">The maximum number of retries to attempt.</param>
		/// <returns>An instantiated retry policy.</returns>
		public static RetryPolicyDefinition ExponentialPolicy(TimeSpan deltaBackoff, int maxAttempts) => new(RetryPolicyType.Exponential, deltaBackoff, maxAttempts);

		/// <summary>
		/// The string representation of the retry policy.
		/// </summary>
		/// <returns>The converted retry policy.</returns>
		public override string ToString() => $"PolicyType: {PolicyType}; DeltaBackoff: {DeltaBackoff}; MaxAttempts: {MaxAttempts};";
	}
}
