/*
 * A network failure that marks itself as retryable: every public constructor passes that flag to
 * the base TapiException.
 */
using System;
using System.Runtime.Serialization;

namespace Relativity.TransferApi.Interfaces.Exceptions
{
	/// <inheritdoc cref="FailureCategory.Network"/>
	[Serializable]
	public class ConnectionLostException : TapiException
	{
		/// <summary>
		/// The three public constructors pass this to the base class. The serialization constructor
		/// does not pass it.
		/// </summary>
		private const bool _IS_RETRYABLE = true;

		/// <inheritdoc />
		public ConnectionLostException() : base(_IS_RETRYABLE)
		{
		}

		/// <inheritdoc />
		public ConnectionLostException(string message) : base(_IS_RETRYABLE, message)
		{
		}

		/// <inheritdoc />
		public ConnectionLostException(string message, Exception innerException) : base(_IS_RETRYABLE, message, innerException)
		{
		}

		/// <inheritdoc />
		protected ConnectionLostException(SerializationInfo info, StreamingContext streamingContext)
			: base(info, streamingContext)
		{
		}

		/// <inheritdoc />
		public override FailureCategory FailureCategory => FailureCategory.Network;
	}
}
