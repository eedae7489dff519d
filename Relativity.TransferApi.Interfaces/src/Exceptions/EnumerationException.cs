using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Relativity.TransferApi.Interfaces.Exceptions
{
	/// <summary>
	/// Raised when a source or destination could not be enumerated; the enumeration retry policy
	/// retries on it.
	/// </summary>
	[Serializable]
	public class EnumerationException : TapiException
	{
		public EnumerationException()
		{
		}

		public EnumerationException(string message)
			: base(message)
		{
		}

		public EnumerationException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		/// <summary>
		/// From a native (Win32) error code: the message is the system text for that code.
		/// </summary>
		public EnumerationException(int nativeErrorCode)
			: base(new Win32Exception(nativeErrorCode).Message)
		{
			HResult = nativeErrorCode;
		}

		protected EnumerationException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public override FailureCategory FailureCategory => FailureCategory.Disk;
	}
}
