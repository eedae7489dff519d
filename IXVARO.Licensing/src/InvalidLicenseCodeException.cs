/*
 * Accepts only a LicensingCoreException as the inner exception and wraps it under the fixed
 * message "Invalid license code."
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace IXVARO.Licensing
{
	[Serializable]
	[ExcludeFromCodeCoverage]
	public class InvalidLicenseCodeException : LicensingCoreException
	{
		public InvalidLicenseCodeException(LicensingCoreException innerException)
		: base("Invalid license code.", innerException)
		{
			// Nothing to do.
		}
	}
}
