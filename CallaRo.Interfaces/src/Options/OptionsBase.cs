namespace CallaRo.Interfaces.Options
{
	using System;
	using CallaRo.Interfaces.Options.Policies;
	using Relativity.TransferApi.Interfaces.Policies;

	/// <summary>
	/// Represents the base set of options that can be set when setting up any transfer job.
	/// </summary>
	public abstract class OptionsBase
	{
		/// <summary>
		/// The default connection count is ProcessorCount × 8. With 4 processors that gives 32, and
		/// with 16 it gives 128.
		/// </summary>
		private const int _DEFAULT_PERFORMANCE_MULTIPLIER = 8;

		/// <summary>
		/// Gets or sets the count of the http connections for a single job.
		/// NOTE: max number of TCP connections per file share server is 20, and it does not accept new connections once it reaches the limit.
		/// It will cause an increase in a number of failures on a transfer job which has a high number of physical files to transfer.
		/// Once we adjust it to the smaller count, we should see a drop in a number of failures.
		/// </summary>
		internal uint MaxHttpConnections { get; set; } = GetDefaultHttpConnectionLimit();

		/// <summary>
		/// Initializes a new instance of the <see cref="OptionsBase"/> class.
		/// </summary>
		protected OptionsBase()
		{
			// The defaults are no retries and no overwriting. The obsolete flag is still set,
			// while CustomOverwritePolicy and JournalPath stay null.
			this.TransferRetryPolicyDefinition = TransferRetryPolicyDefinition.NoRetryPolicy();
			this.OverwritePolicy = false;
		}

		/// <summary>
		/// Gets or sets the transfer retry policy.
		/// </summary>
		public TransferRetryPolicyDefinition TransferRetryPolicyDefinition { get; set; }

		/// <summary>
		/// Gets or sets the journal path.
		/// </summary>
		public string JournalPath { get; set; }

		/// <summary>
		/// Gets or sets the custom overwrite policy.
		/// </summary>
		public IFileOverwritingPolicy CustomOverwritePolicy { get; set; }

		/// <summary>
		/// Gets or sets the value indicating whether files should be overwritten if a file with the same path exists on the destination.
		/// </summary>
		[Obsolete("Use CustomOverwritePolicy instead.")]
		public bool OverwritePolicy { get; set; }

		/// <summary>
		/// This is evaluated once for each options instance, when it is constructed. Changing it
		/// later affects only that object.
		/// </summary>
		private static uint GetDefaultHttpConnectionLimit() => (uint)(Environment.ProcessorCount * _DEFAULT_PERFORMANCE_MULTIPLIER);
	}
}
