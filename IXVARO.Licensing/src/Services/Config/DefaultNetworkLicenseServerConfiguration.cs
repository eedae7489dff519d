/*
 * Shared default configuration whose contact server is "localhost"; Instance returns the same
 * object each time.
 */
using System.Diagnostics.CodeAnalysis;

namespace IXVARO.Licensing.Services.Config
{
	[ExcludeFromCodeCoverage]
	internal static class DefaultNetworkLicenseServerConfiguration
	{
		private static readonly LicenseServerConfiguration s_defaultInstance =
			new LicenseServerConfiguration { ContactServer = "localhost" };

		public static LicenseServerConfiguration Instance => s_defaultInstance;
	}
}
