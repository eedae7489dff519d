/*
 * Timeout exception classified as Network, created retryable by every non-serialization
 * constructor, which can hold the HTTP request involved.
 */
using System;
using System.Net.Http;
using System.Runtime.Serialization;

namespace Relativity.TransferApi.Interfaces.Exceptions
{
	[Serializable]
	public class TransferTimeoutException : TapiException
	{
		private const bool _IS_RETRYABLE = true;

		/// <summary>
		/// Excluded from serialization, so it is null after a round trip and whenever a public
		/// constructor is used; only the internal constructor sets it.
		/// </summary>
		[field: NonSerialized]
		internal HttpRequestMessage HttpRequest { get; }

		public TransferTimeoutException() : base(_IS_RETRYABLE)
		{
		}

		public TransferTimeoutException(string message) : base(_IS_RETRYABLE, message)
		{
		}

		public TransferTimeoutException(string message, Exception innerException) : base(_IS_RETRYABLE, message, innerException)
		{
		}

		internal TransferTimeoutException(string message, Exception innerException, HttpRequestMessage request) : base(_IS_RETRYABLE, message, innerException)
		{
			this.HttpRequest = request;
		}

		protected TransferTimeoutException(SerializationInfo info, StreamingContext streamingContext) : base(info, streamingContext)
		{
		}

		public override FailureCategory FailureCategory => FailureCategory.Network;
	}
}
