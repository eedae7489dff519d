/*
 * Contract that undocks one feature version for some units, days and lock mask, returning an
 * integer.
 */
namespace IXVARO.Licensing.Sentinel.Rms.Licenses
{
    internal interface IRmsUnDockLicense
    {
        int UnDock(string licenseServer, string featureName, string featureVersion, int unitsRequired, int expirationDays, int lockMask);
    }
}
