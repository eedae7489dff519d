/*
 * Connection-termination exception classified as ClientConfiguration and built through the
 * retryable base constructors.
 */
using System;
using System.Runtime.Serialization;

namespace Relativity.TransferApi.Interfaces.Exceptions
{
	[Serializable]
	public class PrematureConnectionTerminationException : TapiException
	{
		/// <summary>
		/// Passed to every non-serialization constructor, so new instances report IsRetryable true;
		/// a deserialized instance takes the stored value instead.
		/// </summary>
		private const bool _IS_RETRYABLE = true;

		public PrematureConnectionTerminationException()
			: base(_IS_RETRYABLE)
		{
		}

		public PrematureConnectionTerminationException(string message)
			: base(_IS_RETRYABLE, message)
		{
		}

		public PrematureConnectionTerminationException(string message, Exception innerException)
			: base(_IS_RETRYABLE, message, innerException)
		{
		}

		protected PrematureConnectionTerminationException(SerializationInfo info, StreamingContext streamingContext) : base(info, streamingContext)
		{
		}

		public override FailureCategory FailureCategory => FailureCategory.ClientConfiguration;
	}
}
