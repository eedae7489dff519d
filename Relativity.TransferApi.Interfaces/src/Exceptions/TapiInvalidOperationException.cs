/*
 * Invalid-operation exception that takes its category from the inner exception when that is a
 * TapiException, and otherwise reports RelOneInfrastructure.
 */
using System;
using System.Runtime.Serialization;

namespace Relativity.TransferApi.Interfaces.Exceptions
{
	[Serializable]
	public class TapiInvalidOperationException : TapiException
	{
		public TapiInvalidOperationException()
		{
		}

		public TapiInvalidOperationException(string message)
			: base(message)
		{
		}

		public TapiInvalidOperationException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		protected TapiInvalidOperationException(SerializationInfo info, StreamingContext streamingContext) : base(info, streamingContext)
		{
		}

		public override FailureCategory FailureCategory
		{
			get
			{
				// Example: wrapping a SocketConnectionException yields Network, while a plain
				// inner exception or none yields RelOneInfrastructure; nested wrappers resolve
				// recursively.
				if (this.InnerException is TapiException innerTapiException)
				{
					return innerTapiException.FailureCategory;
				}

				return FailureCategory.RelOneInfrastructure;
			}
		}
	}
}
