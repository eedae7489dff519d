namespace CallaRo.Interfaces.Exceptions
{
	using System;

	/// <summary>
	/// Thrown when a path is not well formed or cannot be converted.
	/// </summary>
	[Serializable]
	public class InvalidPathException : TransferSdkException
	{
		/// <summary>Initializes a new instance with a message.</summary>
		/// <param name="message">The message.</param>
		public InvalidPathException(string message) : base(message)
		{
		}

		/// <summary>Initializes a new instance with a message and the inner exception.</summary>
		/// <param name="message">The message.</param>
		/// <param name="innerException">The inner exception.</param>
		public InvalidPathException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
