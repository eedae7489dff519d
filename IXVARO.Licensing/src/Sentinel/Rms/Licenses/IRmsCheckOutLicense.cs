/*
 * Contract that checks out one feature at a given version from a license server.
 */
namespace IXVARO.Licensing.Sentinel.Rms.Licenses
{
    internal interface IRmsCheckOutLicense
    {
        void CheckOut(string licenseServer, string featureName, string featureVersion);
    }
}
