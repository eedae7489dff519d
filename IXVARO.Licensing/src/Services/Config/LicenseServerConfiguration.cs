/*
 * Holds one settable contact server string, such as "localhost" or "no-net" in the defaults.
 */
namespace IXVARO.Licensing.Services.Config
{
	internal class LicenseServerConfiguration
	{
		public string ContactServer { get; set; }
	}
}
