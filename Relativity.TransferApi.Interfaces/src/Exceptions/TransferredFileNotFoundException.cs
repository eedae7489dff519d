/*
 * OpenFileFailedException subtype with no overrides, inheriting the NoDataAccess category; its
 * four constructors forward message, inner exception or serialized state unchanged.
 */
using System;
using System.Runtime.Serialization;

namespace Relativity.TransferApi.Interfaces.Exceptions
{
	[Serializable]
	public class TransferredFileNotFoundException : OpenFileFailedException
	{
		public TransferredFileNotFoundException(string message)
			: base(message)
		{
		}

		public TransferredFileNotFoundException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		public TransferredFileNotFoundException()
		{
		}

		protected TransferredFileNotFoundException(SerializationInfo serializationInfo, StreamingContext streamingContext)
			: base(serializationInfo, streamingContext)
		{
		}
	}
}
