namespace Relativity.TransferApi.Interfaces.TransferStates
{
	/// <summary>
	/// Values start at 1, so a default zero value matches no status.
	/// </summary>
	public enum TransferStatusCode
	{
		Success = 1,

		NonZeroNumberOfFailedItems = 2,

		NonZeroNumberOfSkippedItems = 3,

		Interrupted = 4,

		Cancelled = 5,

		/// <summary>
		/// Only applicable for statistics.
		/// </summary>
		InProgress = 6
	}
}
