/*
 * LicensingCoreException subtype whose parameterless constructor chains to the message constructor
 * with a fixed English text, so every public path reaches the base through the same call.
 */
using System;
using System.Runtime.Serialization;

namespace IXVARO.Licensing
{
	[Serializable]
	public class DuplicateLicenseCodeException : LicensingCoreException
	{
		public DuplicateLicenseCodeException()
			: this("Cannot activate license code more than once.")
		{
		}

		public DuplicateLicenseCodeException(string message)
			: base(message)
		{
		}

		public DuplicateLicenseCodeException(string message, Exception inner)
			: base(message, inner)
		{
		}

		protected DuplicateLicenseCodeException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
