/*
 * LicensingCoreException whose message says no more licenses of a named feature are available,
 * optionally wrapping another LicensingCoreException.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using VELMELIA.Logging;
namespace IXVARO.Licensing
{
	[Serializable]
	[ExcludeFromCodeCoverage]
	public class NoMoreLicensesException : LicensingCoreException
	{
		public NoMoreLicensesException(string featureName, LicensingCoreException innerException)
		: base("No more '" + featureName + "' licenses are available.", innerException)
		{
			// Nothing to do.
		}

		/// <summary>
		/// This form passes a null inner exception and logs an error at construction; the
		/// two-argument form does not log.
		/// </summary>
		public NoMoreLicensesException(string featureName)
			: this(featureName, null!)
		{
			Log.Error($"{nameof(NoMoreLicensesException)} thrown for featureName", featureName);
		}
	}
}
