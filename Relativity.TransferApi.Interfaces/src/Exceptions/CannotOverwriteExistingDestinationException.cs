using System;
using System.Runtime.Serialization;

namespace Relativity.TransferApi.Interfaces.Exceptions
{
	/// <inheritdoc cref="FailureCategory.NoDataAccess"/>
	[Serializable]
	public class CannotOverwriteExistingDestinationException : TapiException
	{
		/// <inheritdoc />
		public CannotOverwriteExistingDestinationException(string message)
			: base(message)
		{
		}

		/// <inheritdoc />
		public CannotOverwriteExistingDestinationException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		/// <inheritdoc />
		public CannotOverwriteExistingDestinationException()
		{
		}

		/// <inheritdoc />
		protected CannotOverwriteExistingDestinationException(SerializationInfo info, StreamingContext streamingContext)
			: base(info, streamingContext)
		{
		}

		/// <inheritdoc />
		public override FailureCategory FailureCategory => FailureCategory.NoDataAccess;
	}
}
