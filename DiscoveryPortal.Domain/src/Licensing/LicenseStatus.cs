/*
 * Outcomes of a license status check, numbered from Valid at zero.
 */
namespace DiscoveryPortal.Domain.Licensing;

public enum LicenseStatus
{
    Valid,
    Expired,
    Failure,
    NotConfigured
}
