/*
 * Obsolete subtype classified as Network whose attribute names IOTapiException as the replacement;
 * IOTapiException defaults to NoDataAccess, so keeping the Network category after a switch takes
 * the constructor that accepts a category.
 */
using System;
using System.Runtime.Serialization;

namespace Relativity.TransferApi.Interfaces.Exceptions
{
	[Serializable]
	[Obsolete("This exception has been replaced with IOTapiException and will be removed in the future.")]
	public class UnexpectedNetworkErrorException : TapiException
	{
		public UnexpectedNetworkErrorException(string message) : base(message)
		{
		}

		public UnexpectedNetworkErrorException()
		{
		}

		public UnexpectedNetworkErrorException(string message, Exception innerException) : base(message, innerException)
		{
		}

		protected UnexpectedNetworkErrorException(SerializationInfo serializationInfo, StreamingContext streamingContext)
			: base(serializationInfo, streamingContext)
		{
		}

		public override FailureCategory FailureCategory => FailureCategory.Network;
	}
}
