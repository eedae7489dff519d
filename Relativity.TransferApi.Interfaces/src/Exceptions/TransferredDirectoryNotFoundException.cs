/*
 * Subtype of OpenFileFailedException that adds no state or overrides, so it reports NoDataAccess,
 * yet handlers can still tell it apart from TransferredFileNotFoundException by its type.
 */
using System;
using System.Runtime.Serialization;

namespace Relativity.TransferApi.Interfaces.Exceptions
{
	[Serializable]
	public class TransferredDirectoryNotFoundException : OpenFileFailedException
	{
		public TransferredDirectoryNotFoundException(string message)
			: base(message)
		{
		}

		public TransferredDirectoryNotFoundException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		public TransferredDirectoryNotFoundException()
		{
		}

		protected TransferredDirectoryNotFoundException(SerializationInfo serializationInfo, StreamingContext streamingContext)
			: base(serializationInfo, streamingContext)
		{
		}
	}
}
