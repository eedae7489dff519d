/*
 * TapiException subtype classified as Other; its constructors add no state and pass message, inner
 * exception or serialization data to the base, so IsRetryable stays false unless restored from
 * serialized data.
 */
using System;
using System.Runtime.Serialization;

namespace Relativity.TransferApi.Interfaces.Exceptions
{
	[Serializable]
	public class FileCommitException : TapiException
	{
		public FileCommitException(string message)
			: base(message)
		{
		}

		public FileCommitException()
		{
		}

		public FileCommitException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		protected FileCommitException(SerializationInfo serializationInfo, StreamingContext streamingContext)
			: base(serializationInfo, streamingContext)
		{
		}

		public override FailureCategory FailureCategory => FailureCategory.Other;
	}
}
