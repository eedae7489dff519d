/*
 * TapiException subtype classified as Disk, with four constructors that only forward to the base,
 * so a newly built instance is not retryable.
 */
using System;
using System.Runtime.Serialization;

namespace Relativity.TransferApi.Interfaces.Exceptions
{
	[Serializable]
	public class QuotaExceededException : TapiException
	{
		public QuotaExceededException(string message)
			: base(message)
		{
		}

		public QuotaExceededException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		public QuotaExceededException()
		{
		}

		protected QuotaExceededException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public override FailureCategory FailureCategory => FailureCategory.Disk;
	}
}
