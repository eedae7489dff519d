namespace CallaRo.Interfaces.Exceptions
{
	using System;
	using CallaRo.Interfaces.Properties;

	/// <summary>
	/// Thrown when the transfer service knows no job with the given id (or not of the kind asked for).
	/// </summary>
	[Serializable]
	public class TransferJobDoesNotExistException : TransferSdkException
	{
		/// <summary>Initializes a new instance for a job id.</summary>
		/// <param name="transferJobId">The id of the missing job.</param>
		/// <param name="innerException">The inner exception.</param>
		public TransferJobDoesNotExistException(Guid transferJobId, Exception innerException = null)
			: base($"{Resources.JobDoesNotExistError} {transferJobId}", innerException)
		{
			this.TransferJobId = transferJobId;
		}

		/// <summary>Initializes a new instance with a message.</summary>
		/// <param name="message">The message.</param>
		public TransferJobDoesNotExistException(string message) : base(message)
		{
		}

		/// <summary>Gets the id of the missing job, when known.</summary>
		public Guid? TransferJobId { get; }
	}
}
