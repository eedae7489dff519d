/*
 * TapiException subtype classified as ClientConfiguration whose four constructors forward to the
 * base; unlike InvalidPathCharactersException, it holds no list of characters.
 */
using System;
using System.Runtime.Serialization;

namespace Relativity.TransferApi.Interfaces.Exceptions
{
	[Serializable]
	public class InvalidPathException : TapiException
	{
		public InvalidPathException(string message) : base(message)
		{
		}

		public InvalidPathException(string message, Exception innerException) : base(message, innerException)
		{
		}

		public InvalidPathException()
		{
		}

		protected InvalidPathException(SerializationInfo serializationInfo, StreamingContext streamingContext)
			: base(serializationInfo, streamingContext)
		{
		}

		public override FailureCategory FailureCategory => FailureCategory.ClientConfiguration;
	}
}
