namespace CallaRo.Interfaces.Exceptions
{
	using System;

	/// <summary>
	/// Thrown when a job id is already registered for another path or kind of transfer.
	/// </summary>
	[Serializable]
	public class RegisterTransferException : TransferSdkException
	{
		/// <summary>Initializes a new instance with a message.</summary>
		/// <param name="message">The message.</param>
		public RegisterTransferException(string message) : base(message)
		{
		}

		/// <summary>Initializes a new instance with a message and the inner exception.</summary>
		/// <param name="message">The message.</param>
		/// <param name="innerException">The inner exception.</param>
		public RegisterTransferException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
