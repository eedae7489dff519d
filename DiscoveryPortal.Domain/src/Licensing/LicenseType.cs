/*
 * Kinds of license that can be checked out through ILicensingService.
 */
namespace DiscoveryPortal.Domain.Licensing;

public enum LicenseType
{
    Wrangler,
    IxvaroToRelativity,
    RelativityToIxvaro,
    IxvaroToRelativityOne,
    RelativityOneToIxvaro
}
