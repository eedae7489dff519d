namespace Relativity.TransferApi.Interfaces.Policies
{
	using System.Diagnostics.CodeAnalysis;

	/// <summary>
	/// Represents possible retry policy types.
	/// </summary>
	/// <remarks>
	/// <see cref="NoRetry"/> doesn't require specification of <see cref="TransferOptions.RetryAttempts"/> and <see cref="TransferOptions.SleepInterval"/>;
	/// <see cref="Linear"/> and <see cref="Exponential"/> require it to be specified since setting sleep interval
	/// and retry attempts affects how retry policy would behave.
	/// </remarks>
	[SuppressMessage("Design", "CA1028:Enum Storage should be Int32", Justification = "Consistent with storage in the platform")]
	public enum RetryPolicyType
	{
		/// <summary>
		/// No retries at all.
		/// </summary>
		NoRetry = 0,

		/// <summary>
		/// Constant delay between retries.
		/// </summary>
		/// <example>
		/// Parameters of the policy: SleepInterval = 1, RetryAttempts = 5:
		/// after the first error - policy sleeps 1 second and retries, 5 times in total.
		/// </example>
		Linear,

		/// <summary>
		/// Increasing delay between retries.
		/// </summary>
		/// <example>
		/// Parameters of the policy: SleepInterval = 2, RetryAttempts = 5:
		/// after the first error - policy sleeps 1 second and retries
		/// after the second error - policy sleeps 2 seconds, then 4, 8, and 16 (5th retry attempt).
		/// </example>
		Exponential
	}
}
