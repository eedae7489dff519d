using System;
using System.Runtime.Serialization;

namespace Relativity.TransferApi.Interfaces.Exceptions
{
	/// <inheritdoc cref="FailureCategory.RelOneInfrastructure"/>
	[Serializable]
	public class FailedToCreateEmptyDirectoryException : TapiException
	{
		/// <inheritdoc />
		public FailedToCreateEmptyDirectoryException(string message)
			: base(message)
		{
		}

		/// <inheritdoc />
		public FailedToCreateEmptyDirectoryException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		/// <inheritdoc />
		public FailedToCreateEmptyDirectoryException()
		{
		}

		/// <inheritdoc />
		protected FailedToCreateEmptyDirectoryException(SerializationInfo info, StreamingContext streamingContext)
			: base(info, streamingContext)
		{
		}

		/// <inheritdoc />
		public override FailureCategory FailureCategory =>
			InnerException is TapiException innerTapiException
				? innerTapiException.FailureCategory
				: FailureCategory.RelOneInfrastructure;
	}
}
