/*
 * Mutable record holding the license server setting as a string.
 */
namespace DiscoveryPortal.Domain.Licensing
{
	public sealed record LicenseConfiguration
	{
		public string LicenseServer { get; set; }
	}
}
