/*
 * LicensingCoreException with the standard four constructors and no state of its own; callers
 * supply the message, or the parameterless form leaves the base Exception default text.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace IXVARO.Licensing
{
	[Serializable]
	[ExcludeFromCodeCoverage]
	public class InvalidLicenseServerConfigurationException : LicensingCoreException
	{
		public InvalidLicenseServerConfigurationException()
		{
		}

		public InvalidLicenseServerConfigurationException(string message)
			: base(message)
		{
		}

		public InvalidLicenseServerConfigurationException(string message, Exception inner)
			: base(message, inner)
		{
		}

		protected InvalidLicenseServerConfigurationException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
