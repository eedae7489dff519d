/*
 * Obsolete subtype classified as ClientSystem; its attribute points to IOTapiException, whose
 * default category is NoDataAccess, so moving to it changes the classification unless a category
 * is passed explicitly.
 */
using System;
using System.Runtime.Serialization;

namespace Relativity.TransferApi.Interfaces.Exceptions
{
	[Serializable]
	[Obsolete("This exception has been replaced with IOTapiException and will be removed in the future.")]
	public class IoDeviceErrorException : TapiException
	{
		public IoDeviceErrorException(string message) : base(message)
		{
		}

		public IoDeviceErrorException()
		{
		}

		public IoDeviceErrorException(string message, Exception innerException) : base(message, innerException)
		{
		}

		protected IoDeviceErrorException(SerializationInfo serializationInfo, StreamingContext streamingContext)
			: base(serializationInfo, streamingContext)
		{
		}

		public override FailureCategory FailureCategory => FailureCategory.ClientSystem;
	}
}
