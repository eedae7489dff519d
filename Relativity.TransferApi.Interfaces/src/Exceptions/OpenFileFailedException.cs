/*
 * Exception classified as NoDataAccess and the parent of FileUsedByAnotherProcessException,
 * OpenFileNotSupportedException, TransferredFileNotFoundException and
 * TransferredDirectoryNotFoundException, none of which override the category.
 */
using System;
using System.Runtime.Serialization;

namespace Relativity.TransferApi.Interfaces.Exceptions
{
	[Serializable]
	public class OpenFileFailedException : TapiException
	{
		public OpenFileFailedException(string message)
			: base(message)
		{
		}

		public OpenFileFailedException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		public OpenFileFailedException()
		{
		}

		protected OpenFileFailedException(SerializationInfo info, StreamingContext streamingContext) : base(info, streamingContext)
		{
		}

		public override FailureCategory FailureCategory => FailureCategory.NoDataAccess;
	}
}
