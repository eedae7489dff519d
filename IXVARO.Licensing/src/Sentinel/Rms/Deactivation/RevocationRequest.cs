/*
 * Holds one revocation: license key, activation id and an optional license string. Values cannot
 * change after construction because the setters are private.
 */
namespace IXVARO.Licensing.Sentinel.Rms.Deactivation;

internal class RevocationRequest
{
    public RevocationRequest(string licenseKey, string activationId, string licenseString)
    {
        LicenseKey = licenseKey;
        ActivationId = activationId;
        LicenseString = licenseString;
    }

    internal RevocationRequest()
    {
    }

    public string ActivationId { get; private set; }

    public string LicenseKey { get; private set; }

    public string LicenseString { get; private set; }
}
