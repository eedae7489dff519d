/*
 * Subtype of OpenFileFailedException that overrides nothing, so it reports the inherited
 * NoDataAccess category; handlers catching OpenFileFailedException also catch this type.
 */
using System;
using System.Runtime.Serialization;

namespace Relativity.TransferApi.Interfaces.Exceptions
{
	[Serializable]
	public class FileUsedByAnotherProcessException : OpenFileFailedException
	{
		public FileUsedByAnotherProcessException(string message)
			: base(message)
		{
		}

		public FileUsedByAnotherProcessException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		public FileUsedByAnotherProcessException()
		{
		}

		protected FileUsedByAnotherProcessException(SerializationInfo serializationInfo, StreamingContext streamingContext)
			: base(serializationInfo, streamingContext)
		{
		}
	}
}
