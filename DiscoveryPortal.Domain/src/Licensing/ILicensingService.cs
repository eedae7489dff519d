/*
 * Checks out a license of a given type, and checks it back in.
 */
namespace DiscoveryPortal.Domain.Licensing;

public interface ILicensingService
{
    void CheckIn(LicenseCheckout checkout);

    LicenseCheckout Checkout(LicenseType license);
}
