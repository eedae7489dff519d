/*
 * Subtype of OpenFileFailedException with no overrides, so it inherits the NoDataAccess category;
 * catching the parent type also catches this one, and the constructors only forward to it.
 */
using System;
using System.Runtime.Serialization;

namespace Relativity.TransferApi.Interfaces.Exceptions
{
	[Serializable]
	public class OpenFileNotSupportedException : OpenFileFailedException
	{
		public OpenFileNotSupportedException(string message)
			: base(message)
		{
		}

		public OpenFileNotSupportedException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		public OpenFileNotSupportedException()
		{
		}

		protected OpenFileNotSupportedException(SerializationInfo serializationInfo, StreamingContext streamingContext)
			: base(serializationInfo, streamingContext)
		{
		}
	}
}
