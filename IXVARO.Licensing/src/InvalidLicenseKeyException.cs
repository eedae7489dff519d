/*
 * LicensingCoreException with the standard four constructors and no added state; the parameterless
 * form leaves the message to the base Exception default.
 */
using System;
using System.Runtime.Serialization;

namespace IXVARO.Licensing
{
	[Serializable]
	public class InvalidLicenseKeyException : LicensingCoreException
	{
		public InvalidLicenseKeyException() { }

		public InvalidLicenseKeyException(string message) : base(message) { }

		public InvalidLicenseKeyException(string message, Exception inner) : base(message, inner) { }

		protected InvalidLicenseKeyException(SerializationInfo info, StreamingContext context)
		: base(info, context) { }
	}
}
