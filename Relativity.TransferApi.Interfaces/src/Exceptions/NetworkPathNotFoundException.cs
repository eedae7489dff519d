/*
 * Obsolete subtype classified as NoDataAccess, the same default category as IOTapiException, which
 * its attribute names as the replacement; its constructors forward to the base without adding
 * state.
 */
using System;
using System.Runtime.Serialization;

namespace Relativity.TransferApi.Interfaces.Exceptions
{
	[Serializable]
	[Obsolete("This exception has been replaced with IOTapiException and will be removed in the future.")]
	public class NetworkPathNotFoundException : TapiException
	{
		public NetworkPathNotFoundException(string message) : base(message)
		{
		}

		public NetworkPathNotFoundException()
		{
		}

		public NetworkPathNotFoundException(string message, Exception innerException) : base(message, innerException)
		{
		}

		protected NetworkPathNotFoundException(SerializationInfo serializationInfo, StreamingContext streamingContext)
			: base(serializationInfo, streamingContext)
		{
		}

		public override FailureCategory FailureCategory => FailureCategory.NoDataAccess;
	}
}
