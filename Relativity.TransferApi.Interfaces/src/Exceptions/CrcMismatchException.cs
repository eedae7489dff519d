using System;
using System.Runtime.Serialization;

namespace Relativity.TransferApi.Interfaces.Exceptions
{
	/// <inheritdoc cref="FailureCategory.Disk"/>
	[Serializable]
	public class CrcMismatchException : TapiException
	{
		/// <inheritdoc />
		public CrcMismatchException(string message)
			: base(message)
		{
		}

		/// <inheritdoc />
		public CrcMismatchException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		/// <inheritdoc />
		public CrcMismatchException()
		{
		}

		/// <inheritdoc />
		protected CrcMismatchException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <inheritdoc />
		public override FailureCategory FailureCategory => FailureCategory.Disk;
	}
}
