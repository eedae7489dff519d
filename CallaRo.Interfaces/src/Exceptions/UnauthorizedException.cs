namespace CallaRo.Interfaces.Exceptions
{
	using System;

	/// <summary>
	/// Thrown when the transfer service refuses the credentials (HTTP 401).
	/// </summary>
	[Serializable]
	public class UnauthorizedException : TransferSdkException
	{
		/// <summary>Initializes a new instance with a message.</summary>
		/// <param name="message">The message.</param>
		public UnauthorizedException(string message) : base(message)
		{
		}

		/// <summary>Initializes a new instance with a message and the inner exception.</summary>
		/// <param name="message">The message.</param>
		/// <param name="innerException">The inner exception.</param>
		public UnauthorizedException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
