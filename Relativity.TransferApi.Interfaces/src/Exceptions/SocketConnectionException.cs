/*
 * TapiException subtype classified as Network; unlike TransferTimeoutException, also Network, its
 * constructors use the non-retryable base overloads, so new instances report IsRetryable false.
 */
using System;
using System.Runtime.Serialization;

namespace Relativity.TransferApi.Interfaces.Exceptions
{
	[Serializable]
	public class SocketConnectionException : TapiException
	{
		public SocketConnectionException(string message)
			: base(message)
		{
		}

		public SocketConnectionException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		public SocketConnectionException()
		{
		}

		protected SocketConnectionException(SerializationInfo serializationInfo, StreamingContext streamingContext)
			: base(serializationInfo, streamingContext)
		{
		}

		public override FailureCategory FailureCategory => FailureCategory.Network;
	}
}
