namespace CallaRo.Interfaces.Exceptions
{
	using System;

	/// <summary>
	/// Thrown when the transfer job fails while it runs.
	/// </summary>
	[Serializable]
	public class TransferJobExecutionException : TransferSdkException
	{
		/// <summary>Initializes a new instance with a message.</summary>
		/// <param name="message">The message.</param>
		public TransferJobExecutionException(string message) : base(message)
		{
		}

		/// <summary>Initializes a new instance with a message and the inner exception.</summary>
		/// <param name="message">The message.</param>
		/// <param name="innerException">The inner exception.</param>
		public TransferJobExecutionException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
