/*
 * TapiException subtype classified as RelOneInfrastructure; its four constructors forward to the
 * base without extra state, so new instances are not retryable.
 */
using System;
using System.Runtime.Serialization;

namespace Relativity.TransferApi.Interfaces.Exceptions
{
	[Serializable]
	public class TransferAlreadyExistsException : TapiException
	{
		public TransferAlreadyExistsException(string message)
			: base(message)
		{
		}

		public TransferAlreadyExistsException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		public TransferAlreadyExistsException()
		{
		}

		protected TransferAlreadyExistsException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public override FailureCategory FailureCategory => FailureCategory.RelOneInfrastructure;
	}
}
