/*
 * TapiException subtype reported under ClientConfiguration; each constructor forwards to the
 * matching base one, so new instances keep IsRetryable false, while the serialization constructor
 * restores the stored flag.
 */
using System;
using System.Runtime.Serialization;

namespace Relativity.TransferApi.Interfaces.Exceptions
{
	[Serializable]
	public class FailedToValidateDestinationException : TapiException
	{
		public FailedToValidateDestinationException(string message)
			: base(message)
		{
		}

		public FailedToValidateDestinationException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		public FailedToValidateDestinationException()
		{
		}

		protected FailedToValidateDestinationException(SerializationInfo info, StreamingContext streamingContext)
			: base(info, streamingContext)
		{
		}

		public override FailureCategory FailureCategory => FailureCategory.ClientConfiguration;
	}
}
