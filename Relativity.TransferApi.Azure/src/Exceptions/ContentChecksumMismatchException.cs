using System;
using Relativity.TransferApi.Interfaces.Exceptions;

namespace Relativity.TransferApi.Azure.Exceptions
{
	/// <summary>
	/// The checksum of the transferred content differs from the one stored with it.
	/// </summary>
	[Serializable]
	public class ContentChecksumMismatchException : TapiException
	{
		public ContentChecksumMismatchException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
