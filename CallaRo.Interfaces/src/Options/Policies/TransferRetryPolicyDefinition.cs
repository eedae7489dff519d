namespace CallaRo.Interfaces.Options.Policies
{
	using System;

	/// <summary>
	/// Configures how a transfer retries transient failures.
	/// </summary>
	public sealed class TransferRetryPolicyDefinition
	{
		private TransferRetryPolicyDefinition(TransferRetryPolicyType policyType, TimeSpan deltaBackoff, int maxAttempts)
		{
			this.PolicyType = policyType;
			this.DeltaBackoff = deltaBackoff;
			this.MaxAttempts = maxAttempts;
		}

		/// <summary>
		/// Gets the type of retry policy.
		/// </summary>
		public TransferRetryPolicyType PolicyType { get; }

		/// <summary>
		/// Gets the interval between retries (linear) or the base of the increasing interval (exponential).
		/// </summary>
		public TimeSpan DeltaBackoff { get; }

		/// <summary>
		/// Gets the maximum number of retries.
		/// </summary>
		public int MaxAttempts { get; }

		/// <summary>
		/// Creates a policy that never retries.
		/// </summary>
		/// <returns>The policy.</returns>
		public static TransferRetryPolicyDefinition NoRetryPolicy() => new(TransferRetryPolicyType.NoRetry, TimeSpan.Zero, 0);

		/// <summary>
		/// Creates a policy with a constant delay between retries.
		/// </summary>
		/// <param name="deltaBackoff">The interval between retries.</param>
		/// <param name="maxAttempts">The maximum number of retries.</param>
		/// <returns>The policy.</returns>
		public static TransferRetryPolicyDefinition LinearPolicy(TimeSpan deltaBackoff, int maxAttempts) => new(TransferRetryPolicyType.Linear, deltaBackoff, maxAttempts);

		/// <summary>
		/// Creates a policy with an increasing delay between retries.
		/// </summary>
		/// <param name="deltaBackoff">The base interval between retries.</param>
		/// <param name="maxAttempts">The maximum number of retries.</param>
		/// <returns>The policy.</returns>
		public static TransferRetryPolicyDefinition ExponentialPolicy(TimeSpan deltaBackoff, int maxAttempts) => new(TransferRetryPolicyType.Exponential, deltaBackoff, maxAttempts);

		/// <inheritdoc />
		public override string ToString() => $"PolicyType: {this.PolicyType}; DeltaBackoff: {this.DeltaBackoff}; MaxAttempts: {this.MaxAttempts};";
	}
}
