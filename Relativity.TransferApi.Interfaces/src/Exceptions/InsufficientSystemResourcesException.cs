/*
 * Obsolete TapiException subtype classified as ClientSystem whose attribute names IOTapiException
 * as the replacement; its four constructors forward to the base without adding state.
 */
using System;
using System.Runtime.Serialization;

namespace Relativity.TransferApi.Interfaces.Exceptions
{
	[Serializable]
	[Obsolete("This exception has been replaced with IOTapiException and will be removed in the future.")]
	public class InsufficientSystemResourcesException : TapiException
	{
		public InsufficientSystemResourcesException(string message)
			: base(message)
		{
		}

		public InsufficientSystemResourcesException()
		{
		}

		public InsufficientSystemResourcesException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		protected InsufficientSystemResourcesException(SerializationInfo serializationInfo, StreamingContext streamingContext)
			: base(serializationInfo, streamingContext)
		{
		}

		public override FailureCategory FailureCategory => FailureCategory.ClientSystem;
	}
}
