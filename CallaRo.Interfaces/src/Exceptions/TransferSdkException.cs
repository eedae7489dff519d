namespace CallaRo.Interfaces.Exceptions
{
	using System;

	/// <summary>
	/// The base of every exception the transfer SDK throws.
	/// </summary>
	[Serializable]
	public abstract class TransferSdkException : Exception
	{
		/// <summary>Initializes a new instance with a message.</summary>
		/// <param name="message">The message.</param>
		protected TransferSdkException(string message) : base(message)
		{
		}

		/// <summary>Initializes a new instance with a message and the inner exception.</summary>
		/// <param name="message">The message.</param>
		/// <param name="innerException">The inner exception.</param>
		protected TransferSdkException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
