/*
 * Creates revocation requests after checking that license key and activation id are non-null. The
 * license string may be null, as the creator passes for activations within the feature limit.
 */
namespace IXVARO.Licensing.Sentinel.Rms.Deactivation;

internal class RevocationRequestFactory : IRevocationRequestFactory
{
    public RevocationRequest Create(string licenseKey, string activationId, string licenseString = null)
    {
        if (licenseKey == null)
        {
            throw new System.ArgumentNullException(nameof(licenseKey));
        }

        if (activationId == null)
        {
            throw new System.ArgumentNullException(nameof(activationId));
        }

        return new RevocationRequest(licenseKey, activationId, licenseString);
    }
}
