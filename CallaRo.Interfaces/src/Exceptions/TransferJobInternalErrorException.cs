namespace CallaRo.Interfaces.Exceptions
{
	using System;
	using CallaRo.Interfaces.Properties;

	/// <summary>
	/// Thrown when something went wrong in the transfer service or while preparing the job.
	/// </summary>
	[Serializable]
	public class TransferJobInternalErrorException : TransferSdkException
	{
		/// <summary>Initializes a new instance with the default message.</summary>
		public TransferJobInternalErrorException() : base(Resources.JobInternalError)
		{
		}

		/// <summary>Initializes a new instance with a message and the inner exception.</summary>
		/// <param name="message">The message.</param>
		/// <param name="innerException">The inner exception.</param>
		public TransferJobInternalErrorException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
