using System;
using System.Runtime.Serialization;

namespace Relativity.TransferApi.Interfaces.Exceptions
{
	/// <inheritdoc cref="FailureCategory.Disk"/>
	[Obsolete("This exception has been replaced with IOTapiException and will be removed in the future.")]
	[Serializable]
	public class DiskFullException : TapiException
	{
		/// <inheritdoc />
		public DiskFullException(string message)
			: base(message)
		{
		}

		/// <inheritdoc />
		public DiskFullException()
		{
		}

		/// <inheritdoc />
		public DiskFullException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		/// <inheritdoc />
		protected DiskFullException(SerializationInfo serializationInfo, StreamingContext streamingContext)
			: base(serializationInfo, streamingContext)
		{
		}

		/// <inheritdoc />
		public override FailureCategory FailureCategory => FailureCategory.Disk;
	}
}
