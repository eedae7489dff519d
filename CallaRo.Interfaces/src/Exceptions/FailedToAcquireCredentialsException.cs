namespace CallaRo.Interfaces.Exceptions
{
	using System;

	/// <summary>
	/// Thrown when the caller's authentication provider fails to give credentials.
	/// </summary>
	[Serializable]
	public class FailedToAcquireCredentialsException : TransferSdkException
	{
		/// <summary>Initializes a new instance with a message.</summary>
		/// <param name="message">The message.</param>
		public FailedToAcquireCredentialsException(string message) : base(message)
		{
		}

		/// <summary>Initializes a new instance with a message and the inner exception.</summary>
		/// <param name="message">The message.</param>
		/// <param name="innerException">The inner exception.</param>
		public FailedToAcquireCredentialsException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
