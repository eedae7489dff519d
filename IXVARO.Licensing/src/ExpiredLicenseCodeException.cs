/*
 * LicensingCoreException whose single constructor quotes the feature name, so feature X gives the
 * message 'X' expired.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace IXVARO.Licensing
{
	[Serializable]
	[ExcludeFromCodeCoverage]
	public class ExpiredLicenseCodeException : LicensingCoreException
	{
		public ExpiredLicenseCodeException(string featureName)
		: base($"'{featureName}' expired")
		{
		}
	}
}
