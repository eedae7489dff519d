using System;
using System.Runtime.Serialization;

namespace Relativity.TransferApi.Interfaces.Exceptions
{
	/// <inheritdoc cref="FailureCategory.NoDataAccess"/>
	[Obsolete("This exception has been replaced with IOTapiException and will be removed in the future.")]
	[Serializable]
	public class CloudFileProviderNotRunningException : TapiException
	{
		/// <inheritdoc />
		public CloudFileProviderNotRunningException(string message)
			: base(message)
		{
		}

		/// <inheritdoc />
		public CloudFileProviderNotRunningException()
		{
		}

		/// <inheritdoc />
		public CloudFileProviderNotRunningException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		/// <inheritdoc />
		protected CloudFileProviderNotRunningException(SerializationInfo serializationInfo, StreamingContext streamingContext)
			: base(serializationInfo, streamingContext)
		{
		}

		/// <inheritdoc />
		public override FailureCategory FailureCategory => FailureCategory.NoDataAccess;
	}
}
