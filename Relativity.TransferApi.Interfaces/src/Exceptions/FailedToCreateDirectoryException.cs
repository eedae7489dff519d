using System;
using System.Runtime.Serialization;

namespace Relativity.TransferApi.Interfaces.Exceptions
{
	/// <inheritdoc cref="FailureCategory.RelOneInfrastructure"/>
	[Serializable]
	public class FailedToCreateDirectoryException : TapiException
	{
		/// <inheritdoc />
		public FailedToCreateDirectoryException(string message)
			: base(message)
		{
		}

		/// <inheritdoc />
		public FailedToCreateDirectoryException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		/// <inheritdoc />
		public FailedToCreateDirectoryException()
		{
		}

		/// <inheritdoc />
		protected FailedToCreateDirectoryException(SerializationInfo info, StreamingContext streamingContext)
			: base(info, streamingContext)
		{
		}

		/// <inheritdoc />
		public override FailureCategory FailureCategory => FailureCategory.RelOneInfrastructure;
	}
}
