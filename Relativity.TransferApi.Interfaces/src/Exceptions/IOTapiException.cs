/*
 * Sealed I/O exception whose category is assigned per instance rather than overridden:
 * NoDataAccess by default, or a caller-chosen value through the three-argument constructor.
 */
using System;
using System.Runtime.Serialization;

namespace Relativity.TransferApi.Interfaces.Exceptions
{
	[Serializable]
	public sealed class IOTapiException : TapiException
	{
		public IOTapiException()
		{
			FailureCategory = FailureCategory.NoDataAccess;
		}

		public IOTapiException(string message)
			: base(message)
		{
			FailureCategory = FailureCategory.NoDataAccess;
		}

		/// <summary>
		/// The message is a format string whose {0} receives the inner HResult, and that HResult is
		/// also copied onto this exception; a null innerException fails before the base constructor
		/// runs.
		/// </summary>
		public IOTapiException(string message, Exception innerException)
			: base(string.Format(message, innerException.HResult), innerException)
		{
			HResult = innerException.HResult;
			FailureCategory = FailureCategory.NoDataAccess;
		}

		public IOTapiException(string message, Exception innerException, FailureCategory failureCategory)
			: base(string.Format(message, innerException.HResult), innerException)
		{
			HResult = innerException.HResult;
			FailureCategory = failureCategory;
		}

		private IOTapiException(SerializationInfo serializationInfo, StreamingContext streamingContext)
			: base(serializationInfo, streamingContext)
		{
		}
	}
}
