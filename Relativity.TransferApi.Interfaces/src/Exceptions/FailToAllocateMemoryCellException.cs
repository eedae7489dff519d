/*
 * TapiException subtype reported under the Unknown category; its four constructors only forward a
 * message, inner exception or serialized state to the base, so a newly built instance is not
 * retryable.
 */
using System;
using System.Runtime.Serialization;

namespace Relativity.TransferApi.Interfaces.Exceptions
{
	[Serializable]
	public class FailToAllocateMemoryCellException : TapiException
	{
		public FailToAllocateMemoryCellException(string message)
			: base(message)
		{
		}

		public FailToAllocateMemoryCellException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		protected FailToAllocateMemoryCellException(SerializationInfo serializationInfo, StreamingContext streamingContext)
			: base(serializationInfo, streamingContext)
		{
		}

		public FailToAllocateMemoryCellException()
		{
		}

		public override FailureCategory FailureCategory => FailureCategory.Unknown;
	}
}
