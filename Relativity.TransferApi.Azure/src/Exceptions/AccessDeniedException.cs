using System;
using Relativity.TransferApi.Interfaces.Exceptions;

namespace Relativity.TransferApi.Azure.Exceptions
{
	/// <summary>
	/// A local file or folder of the transfer could not be opened for lack of rights.
	/// </summary>
	[Serializable]
	public class AccessDeniedException : TapiException
	{
		public AccessDeniedException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
