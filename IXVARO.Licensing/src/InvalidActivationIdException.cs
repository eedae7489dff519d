/*
 * LicensingCoreException that wraps an inner exception under the message "Invalid product key
 * specified", the same text InvalidProductKeyException uses, so callers tell the two apart by
 * type, not message.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace IXVARO.Licensing
{
	[Serializable]
	[ExcludeFromCodeCoverage]
	public class InvalidActivationIdException : LicensingCoreException
	{
		public InvalidActivationIdException(Exception innerException)
		: base("Invalid product key specified", innerException)
		{
			// Nothing to do.
		}

		public InvalidActivationIdException(string activationId, string licenseKey, Exception innerException)
		: this(innerException)
		{
			// Nothing to do.
		}

		protected InvalidActivationIdException(SerializationInfo info, StreamingContext context)
		: base(info, context)
		{
			// Nothing to do.
		}
	}
}
