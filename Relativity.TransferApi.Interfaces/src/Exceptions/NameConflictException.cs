/*
 * TapiException subtype classified as ClientConfiguration, whose four constructors forward
 * message, inner exception or serialized state to the base; it has no fields of its own.
 */
using System;
using System.Runtime.Serialization;

namespace Relativity.TransferApi.Interfaces.Exceptions
{
	[Serializable]
	public class NameConflictException : TapiException
	{
		public NameConflictException(string message) : base(message)
		{
		}

		public NameConflictException()
		{
		}

		public NameConflictException(string message, Exception innerException) : base(message, innerException)
		{
		}

		protected NameConflictException(SerializationInfo serializationInfo, StreamingContext streamingContext)
			: base(serializationInfo, streamingContext)
		{
		}

		public override FailureCategory FailureCategory => FailureCategory.ClientConfiguration;
	}
}
