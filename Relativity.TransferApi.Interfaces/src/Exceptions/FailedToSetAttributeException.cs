using System;
using System.Runtime.Serialization;

namespace Relativity.TransferApi.Interfaces.Exceptions
{
	/// <inheritdoc cref="FailureCategory.RelOneInfrastructure"/>
	[Serializable]
	public class FailedToSetAttributeException : TapiException
	{
		/// <inheritdoc />
		public FailedToSetAttributeException(string message)
			: base(message)
		{
		}

		/// <inheritdoc />
		public FailedToSetAttributeException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		/// <inheritdoc />
		public FailedToSetAttributeException()
		{
		}

		/// <inheritdoc />
		protected FailedToSetAttributeException(SerializationInfo info, StreamingContext streamingContext)
			: base(info, streamingContext)
		{
		}

		/// <inheritdoc />
		public override FailureCategory FailureCategory => FailureCategory.RelOneInfrastructure;
	}
}
