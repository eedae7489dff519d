/*
 * LicensingCoreException reporting that no more licenses of a named feature are available,
 * optionally wrapping another LicensingCoreException.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using VELMELIA.Logging;
namespace IXVARO.Licensing
{
	[Serializable]
	[ExcludeFromCodeCoverage]
	public class LicenseCheckOutException : LicensingCoreException
	{
		public LicenseCheckOutException(string featureName, LicensingCoreException innerException)
		: base("No more '" + featureName + "' licenses are available.", innerException)
		{
			// Nothing to do.
		}

		/// <summary>
		/// This form passes a null inner exception and, unlike the two-argument form, logs an error
		/// when the exception is constructed.
		/// </summary>
		public LicenseCheckOutException(string featureName)
			: this(featureName, null!)
		{
			Log.Error($"{nameof(LicenseCheckOutException)} thrown for featureName", featureName);
		}
	}
}
