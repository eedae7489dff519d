/*
 * Contract that builds one revocation request for a license key and activation id; the license
 * string is optional and defaults to null.
 */
using IXVARO.Licensing.Sentinel.DataObjects.Info;

namespace IXVARO.Licensing.Sentinel.Rms.Deactivation
{
    internal interface IRevocationRequestFactory
    {
        RevocationRequest Create(string licenseKey, string activationId, string licenseString = null);
    }
}
